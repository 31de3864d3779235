/*
 * Defines signal payloads. One kind names a scene object. A dispatch payload holds a JSON array
 * whose first entry is a command and whose later entries are its arguments. Execute switches on
 * that command to toggle objects, start help chapters, move the camera, drone or player boat, end
 * the game, or show a warning. Superuser fires a message picked from the configured list, then
 * runs its typed space-separated text as a dispatch command.
 */
using System;
using UnityEngine;
using SimpleJSON;

public class SignalPayloadBehavior : MonoBehaviour, ISignalPayload
{
	#region implemented abstract members of SignalPayload

	public string GetName()
	{
		return this.name;
	}
	#endregion

}

// Dispatcher signal handler
// This is a generic dispatch mechanism that can be utilised by a Dispatch block in a message file
public class SignalPayloadDispatch : ISignalPayload
{
	JSONArray data;

	public static SignalPayloadDispatch CreateFromStrings(string[] args)
	{
		JSONArray N = new JSONArray ();
		foreach (var item in args)
			N.Add (item);

		return CreateFromJSON (N);
	}
	public static SignalPayloadDispatch CreateFromJSON(JSONArray N)
	{
		SignalPayloadDispatch p = new SignalPayloadDispatch ();
		p.data = N;
		return p;
	}
	#region implemented abstract members of SignalPayload

	public void Execute()
	{
		try
		{
			// run through commands
			switch (data[0])
			{
			case "SetActive":
			{
				GameObject g = WorldTool.FindGameObjectIncludingInactive(data[1]);
				if (g)
					g.SetActive(true);
			}
			break;

			case "SetInactive":
			{
				GameObject g = WorldTool.FindGameObjectIncludingInactive(data[1]);
				if (g)
					g.SetActive(false);
			}
			break;

			case "ShowHelp":
				HelpController.RunChapter((string)data[1], data[2].AsInt>0);
				break;

			case "EnterHelm":
				CameraControl.EnterHelm();
				if (data[1] != 0 && data[2] != null)
					CameraControl.SetWalkingPosition(new Vector2(data[1].AsFloat, data[2].AsFloat), true);
				break;

			case "EnterDrone":
				CameraControl.HookOntoDroneAndLookAtPlayer();
				if (data[1] != null)
					DroneControl.SetLocation(data[1].AsFloat, data[2].AsFloat, data[3].AsFloat);
				break;

			case "TeleportPlayer":
			{
				BoatFloat b = Player.GetBoatFloat();
				var t = b.transform;
				// Parenting to the scene origin applies the given x, z and yaw in that local frame
				// before unparenting. Height and the other two angles are kept.
				t.SetParent(SOLVIRAScene.GetSceneOrigin());
				t.localPosition = new Vector3(data[1].AsFloat, t.localPosition.y, data[2].AsFloat);
				t.localEulerAngles = new Vector3(t.localEulerAngles.x, data[3].AsFloat, t.localEulerAngles.z);
				t.SetParent(null);
				b.rbody.velocity = Vector3.zero;
				b.rbody.angularVelocity = Vector3.zero;
				b.AllEnginesStop();
				b.RudderToCenter();
				break;
			}

			case "EndGame":
				AppControl.ShowResult();
				break;

			case "WarnIfNoLines":

				if (UIPanel_LineOverlay.NumberOfSpawnLineActions() == 0)
					UIMessage.DisplayTop(data[1], 4);

				break;
			}
		}
		catch (Exception E)
		{
			Debug.LogWarning (E);
		}
	}

	public string GetName()
	{
		return string.Empty;
	}

	#endregion
	
}

// Configured through the inspector. Will allow users to send test commands during dev.
public class Superuser : MonoBehaviour
{
	public TMPro.TMP_InputField tmpi;
	public TMPro.TMP_Dropdown tmsg;

	public void Execute()
	{
		var opts = Signal.GetAllMessageStrings ();
		Debug.Log ("SU " + opts [tmsg.value] + " " + tmpi.text);
		string[] splits = tmpi.text.Split (' ');
		Signal.Fire (opts [tmsg.value]);

		SignalPayloadDispatch.CreateFromStrings (splits).Execute ();
	}

	private void OnEnable ()
	{
		tmsg.ClearOptions ();
		var all = Signal.GetAllMessageStrings ();
		// The list is the object cached by Signal, so the empty first entry is added to that
		// shared list. It is inserted only when missing.
		if (all.Count == 0 || all [0] != string.Empty)
		{
			all.Insert (0, string.Empty);
		}
		tmsg.AddOptions (all);
	}
}
