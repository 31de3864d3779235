using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.StandIn;

public class HostOptions
{
	public float Seconds = 30;
	public string Scene = null;
	public string DataDir = "./data";
	public string Api = "http://127.0.0.1:5080/";
	public string Input = null;
	public bool Editor = false;
	// Asks for the scene list once the game has booted; --scene then picks from it (at its second position with Pos2).
	public bool List = false, Pos2 = false;
}

/// <summary>
/// Sets the game going on the stand-in engine: the main scene's objects with their inspector fields,
/// the prefab templates, the data folder and the server address; then steps the frame loop.
/// </summary>
public static class GameHost
{
	public static HostOptions Options;
	static bool listPending;

	public static void Boot(HostOptions options)
	{
		Options = options;
		listPending = options.List;
		Loop.Reset();
		UnityEngine.Random.InitState(0);
		ResetGameStatics();
		App.PersistentDataPath = Path.GetFullPath(options.DataDir);
		Directory.CreateDirectory(App.PersistentDataPath);
		NetRequest.homebaseSSL = NetRequest.homebaseStd = options.Api;
		if (options.Scene != null && !options.List)
		{
			Preferences.Load();
			Preferences.SetString("CurrentScene", options.Scene);
			Preferences.Save();
		}
		SOLVIRAScene.onNotification += LogSceneObjects;
		BoatFloat.onNotification += (msg, boat) => { if (msg == BoatMessage.Spawned) LogFenders("Spawned", boat); };
		Fender.onNotification += msg => LogFenders(msg.ToString(), Player.GetBoatFloat());
		FeatureManager.onNotification += (msg, f) => Debug.Log("features: " + msg + (f != null ? " " + f.name : ""));
		Loop.BeginLoad();
		// Editor mode: the scene editor wakes before the scene loads, so the scene's objects can be dragged.
		if (options.Editor) MainScene.Obj("SceneEditor").AddComponent<SceneEditor>();
		HostPrefabs.Register();
		MainScene.Build();
		Loop.EndLoad();
	}

	static void LogSceneObjects(SOLVIRAScene.Message msg, SOLVIRAScene scene, SimpleJSON.JSONNode N)
	{
		if (msg != SOLVIRAScene.Message.HasLoaded) return;
		if (listPending)
		{
			listPending = false;
			SceneHandle.GetListAsync(ShowList);
		}
		foreach (Transform t in SOLVIRAScene.GetSceneOrigin())
			Debug.Log("scene object " + t.name + " at " + t.position);
		Debug.Log("Player at " + GameObject.Find("Player").transform.position);
	}

	/// The app's scene menu: a line per scene; the one that --scene names is started through its handle.
	static void ShowList(System.Collections.Generic.List<SceneHandle> list)
	{
		foreach (SceneHandle h in list)
			Debug.Log("scene " + h.Guid + ": " + h.Name + " - " + h.Description + (h.IsActive() ? ", active" : ", inactive") + (h.HasPos2() ? ", second position" : ""));
		SceneHandle chosen = list.Find(h => h.Guid == Options.Scene);
		if (chosen != null) chosen.Activate(Options.Pos2);
	}

	static void LogFenders(string msg, BoatFloat boat)
	{
		foreach (FenderInfo f in boat.GetFenders())
			Debug.Log(msg + ": fender " + f.fenderPoint.Id + " at local " + f.localPosition);
	}

	/// Steps the frames of `seconds`, applying the input script's actions as they fall due.
	public static void Run(float seconds, InputScript input = null)
	{
		int frames = (int)Math.Ceiling(seconds / Loop.FrameTime - 1e-6), status = (int)Math.Round(5 / Loop.FrameTime);
		for (int i = 1; i <= frames && !App.QuitRequested; i++)
		{
			input?.ApplyDue();
			Loop.Step();
			if (i % status == 0 || i == frames) LogStatus();
		}
	}

	/// What the start shows every five seconds: where the camera and drone are against the boat, the wind and the motor.
	static void LogStatus()
	{
		Transform boat = GameObject.Find("Player").transform, drone = GameObject.Find("Drone").transform, cam = Camera.main.transform;
		WeatherControl w = WeatherControl.Instance;
		GameObject highlight = GameObject.Find("Hilite");
		Debug.Log(string.Format("status t={0:F0}: boat {1} heading {9:F0}°, drone {2} ({3:F0} m off), camera on {4} looking {5:F0}° off the boat, wind {6:F1} m/s from {7:F0}°, motor pitch {8:F2}{10}",
			Time.time, boat.position, drone.position, Vector3.Distance(boat.position, drone.position), CameraControl.GetHookedOnto(),
			Vector3.Angle(cam.forward, boat.position - cam.position), w.CurrSpeed, w.CurrDirection.eulerAngles.y, AudioManager.Instance.Motors[0].GetPitch(), boat.eulerAngles.y,
			highlight ? ", highlight on " + highlight.transform.parent?.name : ""));
	}

	public static void Quit()
	{
		if (Options.Editor) SOLVIRAScene.GetCurrent().Save();
		Loop.Broadcast("OnApplicationQuit");
	}

	/// <summary>
	/// The game keeps its state in static fields; a new boot in the same process starts them afresh,
	/// as a new launch of the app would.
	/// </summary>
	static void ResetGameStatics()
	{
		foreach (Type t in typeof(AppControl).Assembly.GetTypes())
		{
			if (t.IsGenericTypeDefinition) continue;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsLiteral || f.IsInitOnly) continue;
				f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
			}
			if (t.TypeInitializer == null) continue;
			// Runs the type's static initialiser again (reflection's Invoke would not).
			var rerun = new DynamicMethod("rerun", null, Type.EmptyTypes, t.Module, true);
			ILGenerator il = rerun.GetILGenerator();
			il.Emit(OpCodes.Call, t.TypeInitializer);
			il.Emit(OpCodes.Ret);
			rerun.Invoke(null, null);
		}
	}
}
