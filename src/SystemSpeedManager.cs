using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Samples the time each frame to determine a speed for this device, or reads from previous values.
/// </summary>
public class SystemSpeedManager : MonoBehaviour
{

	public static SystemSpeedManager Instance;

	public float FPS;

	static Coroutine _sample;

	public float SampleTime = 5f;

	public GameObject SettingsPanel;

	void Start()
	{
		Instance = this;

		SOLVIRAScene.onNotification += SOLVIRAScene_OnNotification;
		Signal.onNotification += Signal_OnNotification;
	}

	private void OnDestroy ()
	{
		SOLVIRAScene.onNotification -= SOLVIRAScene_OnNotification;
		Signal.onNotification -= Signal_OnNotification;
	}

	void Signal_OnNotification (string msg, ISignalPayload payload = null)
	{
		switch (msg)
		{
		case "quality-changed":
			// reset the FPS timer
			Preferences.SetFloat ("FPS", 0);
			Run ();
			break;
		}
	}

	void SOLVIRAScene_OnNotification (SOLVIRAScene.Message msg, SOLVIRAScene scene, SimpleJSON.JSONNode N)
	{
		if (msg == SOLVIRAScene.Message.HasLoaded)
		{
			Run ();
		}
	}

	/// <summary>
	/// Stops any sample in progress so only one measurement runs; needs Instance to have started
	/// first.
	/// </summary>
	public static void Run ()
	{
		if (_sample != null)
			Instance.StopCoroutine (_sample);

		_sample = Instance.StartCoroutine (Instance.SampleFPS (1f));
	}

	/// <summary>
	/// Waits the given real seconds before counting, then counts frames for SampleTime seconds; for
	/// example 150 frames in 5 seconds gives FPS 30.
	/// </summary>
	IEnumerator SampleFPS (float wait)
	{
		bool _show = false;
		// big hack since this is very delayed for some reason (needs to await input I guess?)
		yield return new WaitForSecondsRealtime (wait);

		// check whether to show 
		if (Preferences.GetFloat ("FPS", 0) <= 0)
		{
			UIMessage.DisplayTop ("msg.sampleFPS.begin", 4);
			_show = true;
		}

		var t0 = Time.realtimeSinceStartup;
		var tEnd = t0 + SampleTime;
		int ct = 0;
		FPS = 0;
		while (Time.realtimeSinceStartup < tEnd)
		{
			yield return new WaitForEndOfFrame ();
			var t = Time.realtimeSinceStartup - t0;
			ct++;
			FPS = ct / t;
		}

		if (_show)
			UIMessage.DisplayTop ("msg.sampleFPS.done", 1f);


		string msg = "done";
		// Below the threshold, 25 by default, the settings panel opens and the fired message
		// becomes quality-measure-actionrequired.
		if (FPS < Preferences.GetFloat ("SettingsOnLowFPS", 25))
		{
			UIPanel_Settings.Activate (SettingsPanel);
			msg = "actionrequired";
		}

		Preferences.SetFloat ("FPS", FPS);
		Preferences.Save ();

		Signal.Fire ("quality-measure-" + msg);

		// Analytics
		string eventName = "performance";
		var dict = new Dictionary<string, object> ();
		dict.Add ("fps", (int)FPS);
		AppAnalytics.Report (eventName, dict);
	}

}
