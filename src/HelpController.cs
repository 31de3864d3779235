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

	private	static AppControl.AppNotification	qc;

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

	public static void RunChapter(JSONNode N, bool immediate = false, string chaptername = null)
	{
		if (N == null || N["Items"] == null)
			return;
		UIMessage.SetInsertionAfterCurrent(immediate,true);
		foreach (var j in N["Items"].AsArray) {
			float recommendedTime = 9999f;
			if (j["Time"] != null)
				recommendedTime = j["Time"].AsFloat;

			if (j["Text"] == null || j["Text"] == string.Empty) {
				if (recommendedTime > 999f)
					recommendedTime = 0.01f;
			}

			UIMessage.MessageItem mp;
			if (j["Chapter"] != null)
			{
				mp = UIMessage.DisplayHelp(j["Chapter"], recommendedTime);
				mp.messageType = UIMessage.MessageType.HelpChapter;
			}
			else
			{
				mp = UIMessage.DisplayHelp(j["Text"] != null ? "help." + j["Text"] : null, recommendedTime );
			}
			if (j["Target"] != null)
				mp.pointTo = j["Target"];
			if (j["Dismiss"] != null)
				mp.dismissSignal = j["Dismiss"];
			mp.postWait = j["Wait"] != null ? j["Wait"].AsFloat : 0.25f;
			mp.location = j["Align"] == "right" ? UIMessage.MessageLocation.Right : UIMessage.MessageLocation.Left;
			if (j["Exec"] != null)
				mp.dispatcher = SignalPayloadDispatch.CreateFromJSON(j["Exec"].AsArray);
			mp.Chapter = chaptername;
		}
		UIMessage.SetInsertionAfterCurrent(false, false);
		if (immediate)
			UIMessage.DismissCurrent();
	}

	private static void _load()
	{
		helpdata = JSON.Parse(Config.Load("Help", false));
		var path = _path();
		if (File.Exists(path)) {
			var str = new StreamReader(path);
			var text = str.ReadToEnd();
			str.Close();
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

	private static string _path() {
		return(AppControl.PersistentDataPath() + "blockedhelp.json");
	}
}
