/*
 * Broadcasts named messages to every subscriber of a static event, with optional per-name rate
 * limiting. The known message names are read once from the "msg" config and cached, and a failed
 * read leaves the list empty.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class Signal
{
	public delegate void Notification(string msg, ISignalPayload payload=null);

	private const string MsgFile = "Assets/Resources/Config/msg.json";
	private static List<string> AllMsgList = null;

	public static event Notification onNotification;

	public static List<string> GetAllMessageStrings()
	{
		if (AllMsgList == null)
		{
			AllMsgList = new List<string>();
			try
			{
				string data = Config.Load("msg", false);
				JSONNode N = JSON.Parse(data);

				for (int i = 0; i < N["items"].AsArray.Count; i++)
					AllMsgList.Add(N["items"].AsArray[i]);
			}
			catch(Exception)
			{
			}
		}

		return AllMsgList;
	}

	private static Dictionary<string, float> blockedUntil = new Dictionary<string, float>();

	public static bool Fire(string msg)
	{
		return Fire(msg, null, 0);
	}

	public static bool Fire(string msg, float blocktime)
	{
		return Fire(msg, null, blocktime);
	}

	public static bool Fire(string msg, ISignalPayload payload)
	{
		return Fire(msg, payload, 0);
	}

	public static bool Fire(string msg, ISignalPayload payload, float blocktime)
	{
		// ignore anything blocked.
		if (blocktime > 0)
		{
			// With a block time, a repeat of the same name before its stored expiry returns false
			// and notifies no one. An accepted fire restarts the window: blocktime 2 at t=10
			// blocks that name until t=12.
			if (blockedUntil.ContainsKey(msg) && Time.realtimeSinceStartup < blockedUntil[msg])
				return false;

			blockedUntil[msg] = Time.realtimeSinceStartup + blocktime;
		}

		Debug.Log("Signal " + msg);
		if (onNotification != null)
			onNotification(msg, payload);
		return true;
	}

	public static void ClearBlocked()
	{
		blockedUntil.Clear();
	}
}
