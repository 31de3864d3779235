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
}

/// <summary>
/// Sets the game going on the stand-in engine: the main scene's objects with their inspector fields,
/// the prefab templates, the data folder and the server address; then steps the frame loop.
/// </summary>
public static class GameHost
{
	public static HostOptions Options;

	public static void Boot(HostOptions options)
	{
		Options = options;
		Loop.Reset();
		UnityEngine.Random.InitState(0);
		ResetGameStatics();
		App.PersistentDataPath = Path.GetFullPath(options.DataDir);
		Directory.CreateDirectory(App.PersistentDataPath);
		NetRequest.homebaseSSL = NetRequest.homebaseStd = options.Api;
		if (options.Scene != null)
		{
			Preferences.Load();
			Preferences.SetString("CurrentScene", options.Scene);
			Preferences.Save();
		}
		SOLVIRAScene.onNotification += LogSceneObjects;
		BoatFloat.onNotification += (msg, boat) => { if (msg == BoatMessage.Spawned) LogFenders("Spawned", boat); };
		Fender.onNotification += msg => LogFenders(msg.ToString(), Player.GetBoatFloat());
		Loop.BeginLoad();
		HostPrefabs.Register();
		MainScene.Build();
		Loop.EndLoad();
	}

	static void LogSceneObjects(SOLVIRAScene.Message msg, SOLVIRAScene scene, SimpleJSON.JSONNode N)
	{
		if (msg != SOLVIRAScene.Message.HasLoaded) return;
		foreach (Transform t in SOLVIRAScene.GetSceneOrigin())
			Debug.Log("scene object " + t.name + " at " + t.position);
		Debug.Log("Player at " + GameObject.Find("Player").transform.position);
	}

	static void LogFenders(string msg, BoatFloat boat)
	{
		foreach (FenderInfo f in boat.GetFenders())
			Debug.Log(msg + ": fender " + f.fenderPoint.Id + " at local " + f.localPosition);
	}

	public static void Run(float seconds)
	{
		for (float t = 0; t < seconds; t += 5)
		{
			Loop.Run(Math.Min(5, seconds - t));
			LogStatus();
		}
	}

	/// What the start shows every five seconds: where the camera and drone are against the boat, the wind and the motor.
	static void LogStatus()
	{
		Transform boat = GameObject.Find("Player").transform, drone = GameObject.Find("Drone").transform, cam = Camera.main.transform;
		WeatherControl w = WeatherControl.Instance;
		Debug.Log(string.Format("status t={0:F0}: boat {1}, drone {2} ({3:F0} m off), camera on {4} looking {5:F0}° off the boat, wind {6:F1} m/s from {7:F0}°, motor pitch {8:F2}",
			Time.time, boat.position, drone.position, Vector3.Distance(boat.position, drone.position), CameraControl.GetHookedOnto(),
			Vector3.Angle(cam.forward, boat.position - cam.position), w.CurrSpeed, w.CurrDirection.eulerAngles.y, AudioManager.Instance.Motors[0].GetPitch()));
	}

	public static void Quit()
	{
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
