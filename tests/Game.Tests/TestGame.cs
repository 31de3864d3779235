using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game as the start does, in a fresh data folder, and keeps its log.
/// </summary>
public static class TestGame
{
	public static readonly List<string> Log = new List<string>();
	static bool hooked;

	public static string NewDataDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string Boot(string scene = null, string dataDir = null, string api = "http://127.0.0.1:9/")
	{
		if (!hooked)
		{
			hooked = true;
			LogCapture.Echo = false;
			LogCapture.Logged += (type, line) => Log.Add(line);
		}
		Log.Clear();
		dataDir = dataDir ?? NewDataDir();
		GameHost.Boot(new HostOptions { DataDir = dataDir, Scene = scene, Api = api });
		return dataDir;
	}

	public static void Run(float seconds) => Loop.Run(seconds);

	/// Steps the loop until the condition holds or the game time runs out.
	public static bool RunUntil(Func<bool> condition, float seconds = 20)
	{
		for (float t = 0; t < seconds; t += Loop.FrameTime)
		{
			if (condition()) return true;
			Loop.Step();
		}
		return condition();
	}

	public static bool Logged(string text) => Log.Exists(l => l.Contains(text));
}
