/*
 * Covers start-up and app-level behaviour around the bundled Test scene: crash detection at boot,
 * building the scene from its file, localised messages and the message queue, mount-point ids,
 * panels, show-once help, hooks, pausing, cache clearing, the superuser console and the result
 * screen. Most tests boot through TestGame, wait for AppControl to reach Running, then check the
 * game through objects found by name and lines in the TestGame log. Restarts reuse the data
 * directory, so preferences, blocked help and cache files written in one boot are read by the
 * next.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class StartTests
{
	/// <summary>
	/// GameObject.Find returns only active objects, so the named object must be shown when this is
	/// called.
	/// </summary>
	static string Text(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

	const string SpawnHelp = "Tap a line button to throw the line.";

	static bool SceneLoaded() => AppControl.Instance().GameState == AppControl.State.Running;

	[Fact]
	public void BootChecksForACrashLeftBehind()
	{
		string dir = TestGame.Boot();
		TestGame.Run(1);
		// After a clean boot the Boot preference is false again, no crash is logged, the start
		// event reports language and quality, and the Superuser object is not active.
		Assert.False(Preferences.GetBool("Boot", true));
		Assert.False(TestGame.Logged("app.crashed"));
		Assert.Contains(TestGame.Log, l => l.StartsWith("Analytics: start {language=English, quality=High}"));
		Assert.True(GameObject.Find("UIMessages").activeSelf);
		Assert.Null(GameObject.Find("Superuser"));

		dir = TestGame.NewDataDir();
		// A prefs file with Boot still 1 makes the next boot log app.crashed, lower Quality from 3
		// to 2 and apply level 2, and turn TerrainShow off.
		File.WriteAllText(Path.Combine(dir, "prefs.json"), "{\"Boot\":1,\"Quality\":3}");
		TestGame.Boot(dataDir: dir);
		TestGame.Run(1);
		Assert.True(TestGame.Logged("Analytics: app.crashed"));
		Assert.Equal(2, Preferences.GetInt("Quality", 0));
		Assert.Equal(2, QualitySettings.GetQualityLevel());
		Assert.False(Preferences.GetBool("TerrainShow", true));
		Assert.False(Preferences.GetBool("Boot", true));
	}

	[Fact]
	public void TheBundledSceneIsBuiltFromItsFile()
	{
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(SceneLoaded));
		// Once running, the overall panel is hidden and the scene root holds the dock and berth
		// area from the scene file.
		Assert.False(GameObject.Find("Canvas").transform.Find("OverallPanel").gameObject.activeSelf);
		Transform root = SOLVIRAScene.GetSceneOrigin();
		Assert.NotNull(root.Find("Dock-D1"));
		Assert.NotNull(root.Find("BerthArea-A1"));
		Assert.Equal(new[] { "D1", "B1", "B2", "B3", "M1" }, GameScene.instance.mountPoints.ConvertAll(m => m.Id));
		Vector3 player = GameObject.Find("Player").transform.position;
		Assert.Equal(-6f, player.x, 1);
		Assert.Equal(-10f, player.z, 1);
		// The boat starts kinematic and is released within 6 s, by which time the scene's weather
		// of speed 6 from direction 225 is applied.
		Assert.True(Player.GetBoatFloat().rbody.isKinematic);
		TestGame.Run(6);
		Assert.Equal(6f, WeatherControl.Instance.Speed);
		Assert.Equal(225f, WeatherControl.Instance.Direction);
		Assert.False(Player.GetBoatFloat().rbody.isKinematic);
		Assert.True(TestGame.Logged("[UITop] Welcome to Marina"));
	}

	[Fact]
	public void AMessageShowsItsLocalisedTextWithArguments()
	{
		TestGame.Boot();
		TestGame.Run(1);
		// The localised text of berth.lines.needed takes the string "2" as its argument.
		UIMessage.DisplayTop("berth.lines.needed", 2, "2");
		Assert.True(TestGame.RunUntil(() => TestGame.Logged("[UITop] You need 2 lines to secure the boat.")));

		// A modal message stays up while others queue: a top message goes behind it, help to the end.
		Assert.True(TestGame.RunUntil(() => TestGame.Logged("scene.loaded")));
		UIMessage.DisplayCentered("test.modal");
		Assert.True(TestGame.RunUntil(() => TestGame.Logged("[UICentered] test.modal")));
		UIMessage.DisplayTop("test.top", 2);
		UIMessage.DisplayHelp("test.help", 2);
		TestGame.Run(0.5f);
		var queue = GameObject.Find("UIMessages").GetComponent<UIMessage>().queue;
		// The modal message stays first, the top message follows and the help message goes last;
		// the modal text is logged only once.
		Assert.Equal(new[] { "test.modal", "test.top", "test.help" }, queue.Select(m => m.key).Where(k => k.StartsWith("test.")));
		Assert.Single(TestGame.Log, l => l == "[UICentered] test.modal");
	}

	[Fact]
	public void NestedMountPointsOfASceneObjectEachGetTheirOwnId()
	{
		TestGame.Boot();
		// The Test scene is loaded first, so Jetty is built on top of a running game.
		Assert.True(TestGame.RunUntil(() => TestGame.Logged("scene.loaded {guid=Test}")));
		// A jetty with a post on an arm and a post beside the arm; the scene answers from the server's cache.
		var jetty = new GameObject("Jetty");
		Prefabs.Register("Jetty", jetty);
		var arm = new GameObject("Arm");
		arm.transform.SetParent(jetty.transform);
		foreach (Transform parent in new[] { arm.transform, jetty.transform })
		{
			var post = new GameObject("Post");
			post.transform.SetParent(parent);
			post.AddComponent<BollardTouch>();
		}
		File.WriteAllText(AppControl.PersistentDataPath("cache") + "scene.one-Jetty", "{\"payload\":{\"Guid\":\"Jetty\",\"Objects\":[{\"Prefab\":\"Jetty\",\"Guid\":\"J1\"}],\"Ropes\":[]}}");
		new SOLVIRAScene().LoadFromConfigOrServer("Jetty");
		Assert.True(ServerTests.Wait(() => TestGame.Logged("scene.loaded {guid=Jetty}")));
		// Each nested post gets its own id, the object's guid with a number: J1.2 and J1.3.
		Assert.Equal(new[] { "J1.2", "J1.3" }, GameScene.instance.mountPoints.ConvertAll(m => m.Id));
	}

	[Fact]
	public void APanelOpensAfterAnotherWasDestroyed()
	{
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(SceneLoaded));
		GameObject lines = WorldTool.FindGameObjectIncludingInactive("Panel_Line"), fenders = WorldTool.FindGameObjectIncludingInactive("Panel_Fender");
		lines.GetComponent<UIPanel>().Show();
		TestGame.Run(0.2f);
		// Destroying the open panel must leave no stale reference that makes showing the next
		// panel throw.
		Object.DestroyImmediate(lines);
		TestGame.Run(0.2f);
		fenders.GetComponent<UIPanel>().Show();
		Assert.False(TestGame.Logged("MissingReferenceException"));
		Assert.True(fenders.activeSelf);
	}

	[Fact]
	public void AShowOnceHelpChapterIsNotShownAgainAfterARestart()
	{
		string dir = TestGame.Boot();
		Assert.True(TestGame.RunUntil(SceneLoaded));
		// The first ShowHelp for SpawnButton shows its text and records the chapter in
		// blockedhelp.json.
		SignalPayloadDispatch.CreateFromStrings(new[] { "ShowHelp", "SpawnButton", "1" }).Execute();
		Assert.True(TestGame.RunUntil(() => TestGame.Logged(SpawnHelp)));
		Assert.True(File.Exists(Path.Combine(dir, "blockedhelp.json")));

		// Booting again with the same data directory reads that file, so the same command only
		// logs that the chapter is blocked.
		TestGame.Boot(dataDir: dir);
		Assert.True(TestGame.RunUntil(SceneLoaded));
		SignalPayloadDispatch.CreateFromStrings(new[] { "ShowHelp", "SpawnButton", "1" }).Execute();
		TestGame.Run(5);
		Assert.False(TestGame.Logged(SpawnHelp));
		Assert.True(TestGame.Logged("blocking help SpawnButton"));
	}

	[Fact]
	public void AHookRunsItsDispatchCommand()
	{
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(SceneLoaded));
		// berth-done is hooked to a dispatch command that ends the game.
		Signal.Fire("berth-done");
		Assert.True(TestGame.RunUntil(() => AppControl.Instance().GameState == AppControl.State.Ended));
	}

	[Fact]
	public void PauseStopsGameTimeAndResumeRestartsIt()
	{
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(SceneLoaded));
		// Pausing sets timeScale to 0, so Time.time stands still while the loop keeps stepping.
		AppControl.PauseSimulation();
		TestGame.Run(0.5f);
		Assert.Equal(0f, Time.timeScale);
		float t = Time.time;
		TestGame.Run(1);
		Assert.Equal(t, Time.time);
		AppControl.ResumeSimulation();
		TestGame.Run(0.5f);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Time.time > t);
	}

	[Fact]
	public void ASettingsPagePausesTheGameUntilTheSettingsClose()
	{
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(SceneLoaded));
		// Showing a settings page pauses the game; hiding the panel brings timeScale back to 1.
		UIPanel_Settings.Activate(WorldTool.FindGameObjectIncludingInactive("SettingsBoat"));
		TestGame.Run(0.5f);
		Assert.Equal(0f, Time.timeScale);
		WorldTool.FindGameObjectIncludingInactive("Panel_Settings").SetActive(false);
		TestGame.Run(0.5f);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void ClearingTheCacheEmptiesItsFolderAndSaysSo()
	{
		string dir = TestGame.Boot();
		TestGame.Run(1);
		File.WriteAllText(Path.Combine(AppControl.PersistentDataPath("cache"), "scene-many"), "[]");
		// Deletes every file in the cache folder and shows a centred confirmation.
		AppControl.ClearCache();
		Assert.Empty(Directory.GetFiles(Path.Combine(dir, "cache")));
		Assert.True(TestGame.RunUntil(() => TestGame.Logged("[UICentered] The cache has been cleared.")));
	}

	[Fact]
	public void TheSuperuserConsoleFiresTheChosenSignalAndRunsTheTypedCommand()
	{
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(SceneLoaded));
		// The Superuser object stays inactive until the SetActive command shows it.
		SignalPayloadDispatch.CreateFromStrings(new[] { "SetActive", "Superuser" }).Execute();
		var su = GameObject.Find("Superuser").GetComponent<Superuser>();
		su.tmsg.value = su.tmsg.options.FindIndex(o => o.text == "line-panel-open");
		su.tmpi.text = "TeleportPlayer 20 -5 90";
		// Execute fires the signal chosen in the dropdown and runs the typed command, whose
		// heading of 90 turns the player to 90 degrees.
		su.Execute();
		TestGame.Run(0.1f);
		Assert.True(TestGame.Logged("Signal line-panel-open"));
		Assert.Equal(90f, GameObject.Find("Player").transform.eulerAngles.y, 1);
	}

	[Fact]
	public void TheEndOfTheGameShowsTheResultWithTheHealthSummary()
	{
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(SceneLoaded));
		// Shows the top message, then PanelResult with the health summary and the subscription
		// note within 30 s, and the game ends paused.
		AppControl.ShowResult();
		Assert.True(TestGame.RunUntil(() => GameObject.Find("PanelResult") != null, 30));
		Assert.True(TestGame.Logged("[UITop] Well done! The game is over."));
		Assert.StartsWith("Perfect! Your boat has no damage.", Text("PanelResult"));
		Assert.EndsWith("A subscription unlocks more settings.", Text("PanelResult"));
		TestGame.Run(0.5f);
		Assert.Equal(0f, Time.timeScale);
	}
}
