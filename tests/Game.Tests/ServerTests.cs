/*
 * Checks the network paths of the game against an in-process GameServer: the scene list with user
 * details, a server-only scene with its harbour, the response cache under RemoteFirst and
 * LocalFirst, the error path with no server and no cache, voucher checks and image loading. xUnit
 * builds a new instance, and so a new server, for every test and disposes it afterwards; some
 * tests dispose it early to see what happens when the server is gone. Requests are observed
 * through NetRequest log lines and through files in the data directory's cache folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SimpleJSON;
using StandIn.Server;
using UnityEngine;
using Xunit;

// The game against the server stand-in, started here on a free loopback port.
public class ServerTests : IDisposable
{
	readonly GameServer server = new GameServer(0, quiet: true);

	public void Dispose() => server.Dispose();

	// Requests finish in wall-clock time while the loop's time is simulated: step with a short pause.
	internal static bool Wait(Func<bool> done) => TestGame.RunUntil(() => { Thread.Sleep(1); return done(); }, 40);

	/// <summary>
	/// Matches a NetRequest log line containing the path anywhere in it, so a shorter path also
	/// matches longer ones that include it.
	/// </summary>
	static bool Requested(string path) => TestGame.Log.Any(l => l.StartsWith("NetRequest: ") && l.Contains(path));

	static string Boot(string scene = null, string api = null, bool loaded = true)
	{
		// Without api the game is given a loopback address on port 9, where the tests expect
		// requests to fail.
		string dir = TestGame.Boot(scene, null, api ?? "http://127.0.0.1:9/");
		// loaded false waits only until FeatureManager exists, for tests that need no scene.
		Assert.True(loaded ? Wait(() => TestGame.Logged("Analytics: scene.loaded")) : TestGame.RunUntil(() => FeatureManager.instance != null));
		return dir;
	}

	static List<string> SceneObjects() => SOLVIRAScene.GetSceneOrigin().Cast<Transform>().Select(t => t.name).ToList();

	[Fact]
	public void TheSceneListComesWithUserDetailsAndABundledSceneStartsAtItsSecondPosition()
	{
		Boot(api: server.Url);
		List<SceneHandle> list = null;
		SceneHandle.GetListAsync(l => list = l);
		Assert.True(Wait(() => list != null));

		// The list request carries the prefs and settings in its JSON payload.
		Assert.Contains(TestGame.Log, l => l.StartsWith("JSON Payload=") && l.Contains("\"prefs\"") && l.Contains("\"settings\""));
		Assert.Equal(new[] { "Test", "ServerOnly" }, list.Select(h => h.Guid));
		Assert.Equal("Marina", list[0].Name);
		Assert.Equal("A scene that only the server has.", list[1].Description);
		Assert.True(list[0].HasPos2() && list[0].IsActive());
		// The bundled Test scene has a second position and is active; ServerOnly has neither.
		Assert.False(list[1].HasPos2() || list[1].IsActive());

		TestGame.Log.Clear();
		list[0].Activate(true);
		Assert.True(Wait(() => TestGame.Logged("Analytics: scene.loaded {guid=Test}")));
		// Activating the bundled scene builds it without fetching scene/one, and the player starts
		// at (-2, 0, -20).
		Assert.False(Requested("scene/one"));
		Assert.True(TestGame.Logged("Player at (-2.0, 0.0, -20.0)"));
	}

	[Fact]
	public void ASceneOnlyOnTheServerIsBuiltWithItsHarbour()
	{
		Boot("ServerOnly", server.Url);

		// The install id sits between the route and the guid in both the scene and the harbour
		// request.
		Assert.True(Requested("scene/one/" + Settings.GetInstallId() + "/ServerOnly"));
		Assert.True(Requested("harbour/one/" + Settings.GetInstallId() + "/H1"));
		var names = SceneObjects();
		Assert.Single(names, "Dock-D1");
		Assert.Contains("Bollard-B1", names);
		Assert.Contains("Buoy-M1", names);
		// The scene origin is placed at the Bay location from GameLocations.
		Assert.Equal(GameLocations.GetLocationByName("Bay").position, SOLVIRAScene.GetSceneOrigin().position);
		Assert.Equal("Server harbour", SOLVIRAScene.GetCurrent().scenename);
	}

	[Fact]
	public void RemoteFirstRewritesTheCacheWhichAnswersWhenTheServerIsGoneAndLocalFirstAsksNoServer()
	{
		// The cache file name turns the route's slashes into dots and adds the guid after a dash:
		// scene/one and ServerOnly give scene.one-ServerOnly.
		string cached = Path.Combine(Boot(api: server.Url), "cache", "scene.one-ServerOnly");
		Directory.CreateDirectory(Path.GetDirectoryName(cached));
		// A stale entry is written first so the test can see RemoteFirst replace it with the
		// server's answer.
		File.WriteAllText(cached, "{\"payload\":{\"Guid\":\"Stale\"}}");
		JSONNode answer = null;
		string error = "none";
		NetRequest.ApiCallbackJson keep = (N, e) => { answer = N; error = e; };
		NetRequest.APICallJson("scene/one", "ServerOnly", null, keep, NetRequest.CachePolicy.RemoteFirst);
		Assert.True(Wait(() => answer != null));
		Assert.Equal("ServerOnly", (string)answer["Guid"]);
		Assert.Contains("Server harbour", File.ReadAllText(cached));

		server.Dispose();
		answer = null;
		NetRequest.APICallJson("scene/one", "ServerOnly", null, keep, NetRequest.CachePolicy.RemoteFirst);
		Assert.True(Wait(() => answer != null));
		// With the server gone, RemoteFirst falls back to the cached copy, reports no error and
		// queues no network.error message.
		Assert.Equal(("ServerOnly", null), ((string)answer["Guid"], error));
		Assert.DoesNotContain(UnityEngine.Object.FindObjectOfType<UIMessage>().queue, m => m.key == "network.error");

		TestGame.Log.Clear();
		byte[] got = null;
		// LocalFirst answers from the cache before the call returns, so got is already set and no
		// request is logged.
		NetRequest.APICallRaw("scene/one", "ServerOnly", null, (r, e) => got = r, NetRequest.CachePolicy.LocalFirst);
		Assert.Contains("Server harbour", System.Text.Encoding.UTF8.GetString(got));
		Assert.False(Requested("scene/one"));
	}

	[Fact]
	public void WithNeitherServerNorCacheTheErrorIsShownAndHandedOn()
	{
		Boot();
		var network = GameObject.Find("Canvas").transform.Find("UINetwork").gameObject;
		string error = null;
		bool called = false;
		// The UINetwork overlay shows the loading text while the call is pending.
		NetRequest.APICallJson("scene/many", "", null, (N, e) => { called = true; error = e; }, NetRequest.CachePolicy.RemoteFirst);
		Assert.True(network.activeSelf);
		Assert.Equal(Localization.StringForKey("network.loading", ""), network.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

		Assert.True(Wait(() => called));
		Assert.NotNull(error);
		Assert.False(network.activeSelf);
		var queue = UnityEngine.Object.FindObjectOfType<UIMessage>().queue;
		// The callback receives the error text, and the same text is the argument of the queued
		// network.error message.
		Assert.Contains(queue, m => m.key == "network.error" && m.args[0] == error);

		// A scene that cannot be loaded is reported by a scene.load.error message naming its guid.
		new SOLVIRAScene().LoadFromServer("Nowhere");
		Assert.True(Wait(() => queue.Any(m => m.key == "scene.load.error" && m.args[0] == "Nowhere")));
	}

	[Fact]
	public void TheStandInRefusesAVoucherAndNoFeatureChanges()
	{
		Boot(api: server.Url, loaded: false);
		var heard = new List<FeatureManager.Message>();
		FeatureManager.onNotification += (m, f) => { if (m != FeatureManager.Message.AllReady) heard.Add(m); };

		// An empty code is refused without any request; FREE is sent to voucher/validate with a
		// further path segment before it, and the only message heard is VoucherInvalid.
		Assert.False(FeatureManager.instance.CheckVouchers(""));
		Assert.False(Requested("voucher/validate"));
		Assert.True(FeatureManager.instance.CheckVouchers("FREE"));
		Assert.True(Wait(() => heard.Count > 0));
		Assert.Contains(TestGame.Log, l => l.StartsWith("NetRequest: " + server.Url + "voucher/validate/") && l.EndsWith("/FREE"));
		Assert.Equal(new[] { FeatureManager.Message.VoucherInvalid }, heard);
	}

	[Fact]
	public void AnImageIsLoadedFromTheServerThenFromTheCache()
	{
		string dir = Boot(api: server.Url, loaded: false);
		Texture2D tex = null;
		TextureTool.LoadFromNet("image", "dot.png", t => tex = t);
		Assert.True(Wait(() => tex != null));
		// The 2 by 1 image is cached as image-dot.png; the second load, with the server gone, is
		// answered from that file before LoadFromNet returns.
		Assert.Equal((2, 1), (tex.width, tex.height));
		Assert.True(File.Exists(Path.Combine(dir, "cache", "image-dot.png")));

		server.Dispose();
		TestGame.Log.Clear();
		tex = null;
		TextureTool.LoadFromNet("image", "dot.png", t => tex = t);
		Assert.Equal(2, tex.width);
		Assert.False(Requested("image"));
	}
}
