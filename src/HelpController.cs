/*
 * Plays scripted help chapters, read from the "Help" config, by queueing their items as UIMessage
 * entries. Chapters marked ShowOnce are recorded in a blocked JSON object saved to a file in the
 * persistent data path, so they are skipped later until CleanBlockers clears the record. The first
 * RunChapter call subscribes to AppControl so that messages are reset when a game starts or ends.
 */
using UnityEngine;
using System.IO;
using SimpleJSON;
using System;

public class HelpController {
	private static JSONNode helpdata;
	private static JSONNode blocked = new JSONClass();
	private static bool initialized = false;

	public static void CleanBlockers()
	{
		blocked = new JSONClass();
		_save();
		UIMessage.DisplayCentered("msg.help.deleted", 1.5f);
	}

	// clean up state ...
	public static void Reset()
	{
		UIMessage.Reset();
	}

	// execute all buildin scene chapters
	// return false if help is blocked

	public static bool RunChapter(String k, bool immediate = false)
	{
		if (!initialized) {
			initialized = true;
			AppControl.onNotification += AppControl_OnNotification;
		}

		if (helpdata == null)
			_load();
		JSONNode help = helpdata[k];
		if (help != null) {
			bool showOnce = help["ShowOnce"] != null && help["ShowOnce"].AsBool;
			if (showOnce && blocked [k].AsInt > 0) {
				UnityEngine.Debug.Log ("blocking help " + k);
				return(false);
			}

			RunChapter(help, immediate, k);
			if (showOnce) {
				blocked[k].AsInt = 1;
				_save ();
			}
		}
		else
			RunChapter(SOLVIRAScene.GetHelp(k), immediate, k);

		return(true);
	}

	// cleanup


	private static void AppControl_OnNotification(AppControl.AppMessage message) {
		// cleanup
		switch( message ) {
		case AppControl.AppMessage.GameWillStart:
			Reset();
			break;
		case AppControl.AppMessage.GameEnded:
			Reset();
			break;
		}
	}

	/// <summary>
	/// Does nothing without an Items array. Each item's Time defaults to 9999. An item without text
	/// whose time is above 999 gets 0.01 so it passes almost at once: no Text and no Time gives
	/// 0.01, while no Text with Time 5 keeps 5.
	/// </summary>
	public static void RunChapter(JSONNode N, bool immediate = false, string chaptername = null)
	{
		if (N == null || N["Items"] == null)
			return;
		// Items are inserted after the current message while the loop runs, and insertion is
		// switched back off afterwards.
		UIMessage.SetInsertionAfterCurrent(immediate,true);
		foreach (var item in N["Items"].AsArray) {
			float recommendedTime = 9999f;
			if (item["Time"] != null)
				recommendedTime = item["Time"].AsFloat;

			if (item["Text"] == null || item["Text"] == string.Empty) {
				if (recommendedTime > 999f)
					recommendedTime = 0.01f;
			}

			UIMessage.MessageItem message;
			if (item["Chapter"] != null)
			{
				message = UIMessage.DisplayHelp(item["Chapter"], recommendedTime);
				message.messageType = UIMessage.MessageType.HelpChapter;
			}
			else
			{
				// Plain text items are looked up under their Text value with a "help." prefix.
				message = UIMessage.DisplayHelp(item["Text"] != null ? "help." + item["Text"] : null, recommendedTime );
			}
			if (item["Target"] != null)
				message.pointTo = item["Target"];
			if (item["Dismiss"] != null)
				message.dismissSignal = item["Dismiss"];
			// The wait after an item defaults to 0.25, and any Align value other than "right"
			// places the message on the left.
			message.postWait = item["Wait"] != null ? item["Wait"].AsFloat : 0.25f;
			message.location = item["Align"] == "right" ? UIMessage.MessageLocation.Right : UIMessage.MessageLocation.Left;
			if (item["Exec"] != null)
				message.dispatcher = SignalPayloadDispatch.CreateFromJSON(item["Exec"].AsArray);
			message.Chapter = chaptername;
		}
		UIMessage.SetInsertionAfterCurrent(false, false);
		// With immediate set, the current message is dismissed so the items just inserted after it
		// come next.
		if (immediate)
			UIMessage.DismissCurrent();
	}

	/// <summary>
	/// Loads the help config each time helpdata is still null. A saved blocked file replaces the
	/// in-memory object, and a parse that yields null falls back to an empty object.
	/// </summary>
	private static void _load()
	{
		helpdata = JSON.Parse(Config.Load("Help", false));
		var path = _path();
		if (File.Exists(path)) {
			var reader = new StreamReader(path);
			var text = reader.ReadToEnd();
			reader.Close();
			blocked = JSON.Parse(text);
		}
		if (blocked == null)
			blocked = new JSONClass();
	}
	private static void _save() 
	{
		var sw = new StreamWriter(_path());
		sw.WriteLine(blocked.ToJSON(0));
		sw.Close();
	}

	/// <summary>
	/// The file name is appended directly to PersistentDataPath() with no separator added.
	/// </summary>
	private static string _path() {
		return(AppControl.PersistentDataPath() + "blockedhelp.json");
	}
}
