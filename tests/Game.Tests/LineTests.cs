/*
 * Drives the mooring-line feature in the Test scene end to end: choosing mount-point arrows on the
 * line panel, the overlay's spawn and release actions, throwing ropes onto bollards, adapting rope
 * length, the scene's own buoy rope, and berthing. Helpers boot with a fixed random seed, move the
 * boat through the TeleportPlayer dispatch command and press UI buttons by invoking their onClick.
 * The tests then step the loop and read results from the TestGame log, LineManager and Rope
 * notifications, and spawned components. Objects are found by name, so the helpers depend on names
 * such as "LineArrow BowPort 90" and "LineActionSpawn".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class LineTests
{
	static void Boot()
	{
		// A fixed seed makes runs repeat; the loop then gets up to 10 seconds to log scene.loaded.
		Random.InitState(5);
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(() => TestGame.Logged("scene.loaded"), 10));
	}

	// Boots the Test scene and puts the boat at (x, z) with heading 0, as the TeleportPlayer dispatch does.
	static BoatFloat Ready(float x = 6.3f, float z = 0)
	{
		Boot();
		Teleport(x, z);
		return Player.GetBoatFloat();
	}

	static void Teleport(float x, float z)
	{
		// Invariant formatting keeps 6.3 as "6.3" in any culture, because the command parses its
		// arguments from strings; the 0.1 s step lets the move take effect.
		SignalPayloadDispatch.CreateFromStrings(new[] { "TeleportPlayer", System.FormattableString.Invariant($"{x}"), System.FormattableString.Invariant($"{z}"), "0" }).Execute();
		TestGame.Run(0.1f);
	}

	static UIPanel_Line OpenPanel()
	{
		var p = WorldTool.FindGameObjectIncludingInactive("Panel_Line").GetComponent<UIPanel_Line>();
		p.Show();
		TestGame.Run(0.1f);
		return p;
	}

	/// <summary>
	/// Single throws when no arrow or more than one has that name, so a missing or duplicated
	/// direction fails here.
	/// </summary>
	static UiLineArrow Arrow(UIPanel_Line p, string name) => p.GetComponentsInChildren<UiLineArrow>().Single(a => a.name == "LineArrow " + name);

	static void Tap(UIPanel_Line p, string name) => Arrow(p, name).GetComponent<Button>().onClick.Invoke();

	/// <summary>
	/// Overlay actions are told apart only by their name prefix, for example LineActionSpawn or
	/// LineActionRelease.
	/// </summary>
	static UILineAction[] Actions(string kind) =>
		UIPanel_LineOverlay.Instance.GetComponentsInChildren<UILineAction>().Where(a => a.name.StartsWith("LineAction" + kind)).ToArray();

	/// <summary>
	/// Leaves out ropes owned by Scene, such as the Test scene's own buoy rope.
	/// </summary>
	static Rope[] PlayerRopes() => Rope.spawnedRopes.Where(r => r.owner == Rope.Owner.Player).ToArray();

	/// <summary>
	/// Sorted so assertions do not depend on the order in which markers were created.
	/// </summary>
	static string[] MarkerLabels() => Object.FindObjectsOfType<TMPro.TextMeshPro>().Where(t => t.name == "Label").Select(t => t.text).OrderBy(t => t).ToArray();

	/// <summary>
	/// Selects one arrow, presses the first spawn action and waits up to 15 s for the rope to stop
	/// connecting and log connectingDone; the newest player rope is taken as the thrown one.
	/// </summary>
	static Rope Throw(string arrow)
	{
		Tap(OpenPanel(), arrow);
		TestGame.Run(0.1f);
		Actions("Spawn")[0].Button.onClick.Invoke();
		Rope r = PlayerRopes().Last();
		Assert.True(TestGame.RunUntil(() => !r.isConnecting && TestGame.Logged(r.gobA.name + "-" + r.gobB.name + ": connectingDone"), 15));
		return r;
	}

	/// <summary>
	/// Index of the first log line containing the text, or -1 if none does; tests compare these
	/// indices to check the order of events.
	/// </summary>
	static int At(string text) => TestGame.Log.FindIndex(l => l.Contains(text));

	[Fact]
	public void TheLinePanelShowsAnArrowPerDirectionAndKeepsTheLastSelectedLines()
	{
		Boot();
		var held = new List<LineIntention>();
		// Mirrors LineManager's added and removed notifications, so held lists the intentions in
		// the order they are kept.
		LineManager.onNotification += (m, lm, li) => { if (m == LineManager.LineMessage.added) held.Add(li); if (m == LineManager.LineMessage.removed) held.Remove(li); };
		var p = OpenPanel();

		Assert.Equal(Player.GetMountPoints().Sum(m => m.mountPoint.Directions.Length), p.GetComponentsInChildren<UiLineArrow>().Length);
		Assert.Equal(8, p.GetComponentsInChildren<UiLineArrow>().Length);
		foreach (string a in new[] { "BowPort 90", "BowStarboard -90", "SternStarboard -90", "SternPort 90" }) Tap(p, a);

		// Three lines at most: the oldest selection is dropped, the rest keep their order.
		Assert.Equal(new[] { "BowStarboard 1", "SternStarboard 2", "SternPort 3" }, held.Select(l => l.mountPointInfo.gameObject.name + " " + l.idx));
		// The dropped arrow returns to its normal color while a held one keeps the selected color.
		Assert.Equal(Arrow(p, "BowPort 90").NormalColor, Arrow(p, "BowPort 90").Target.color);
		Assert.Equal(Arrow(p, "SternPort 90").SelectedColor, Arrow(p, "SternPort 90").Target.color);
		// Tapping a held arrow again deselects it and the rest are renumbered from 1:
		// SternStarboard goes from 2 to 1, SternPort from 3 to 2.
		Tap(p, "BowStarboard -90");
		Assert.Equal(new[] { "SternStarboard 1", "SternPort 2" }, held.Select(l => l.mountPointInfo.gameObject.name + " " + l.idx));
		TestGame.Run(0.1f);
		// One spawn action per held intention, here 2.
		Assert.Equal(2, UIPanel_LineOverlay.NumberOfSpawnLineActions());
	}

	[Fact]
	public void AnIntentionTargetsTheBestMountPointInRangeAndGreysItsButtonWhenOutOfRange()
	{
		Ready();
		var heard = new List<string>();
		// Records each message with the Id of the intention's target; ?. gives an empty Id when
		// there is no target, which produces the "outOfRange " entry below.
		LineManager.onNotification += (m, lm, li) => heard.Add(m + " " + li.desiredMountPoint?.Id);
		Tap(OpenPanel(), "BowStarboard -90");
		TestGame.Run(0.1f);
		UILineAction spawn = Actions("Spawn").Single();

		// At the default x of 6.3 the bow starboard line targets bollard B1, the button is active,
		// shows a distance in metres and the marker is labelled 1.
		Assert.Contains("inRange B1", heard);
		Assert.True(spawn.Button.interactable);
		Assert.EndsWith("m", spawn.DistanceLabel.text);
		Assert.Equal(new[] { "1" }, MarkerLabels());

		// At x -40 no mount point is in range: the intention loses its target, the button greys
		// out, its distance label empties and the marker goes.
		Teleport(-40, 0);
		Assert.True(TestGame.RunUntil(() => heard.Last() == "outOfRange ", 1));
		TestGame.Run(0.1f);
		Assert.False(spawn.Button.interactable);
		Assert.Equal("", spawn.DistanceLabel.text);
		Assert.Empty(MarkerLabels());
	}

	[Fact]
	public void SpawnButtonsThrowLinesThatConnectToTheBollards()
	{
		// Starts out of range, so pressing the spawn buttons must create no rope.
		Ready(-40, 0);
		var p = OpenPanel();
		Tap(p, "BowStarboard -90");
		Tap(p, "SternStarboard -90");
		TestGame.Run(0.1f);
		foreach (var a in Actions("Spawn")) a.Button.onClick.Invoke();
		Assert.Empty(PlayerRopes());

		Teleport(6.3f, 0);
		TestGame.Run(0.3f);
		Actions("Spawn")[0].Button.onClick.Invoke();
		TestGame.Run(0.1f);
		// The first press removed its action, so exactly one spawn action is left for the second
		// line.
		Actions("Spawn").Single().Button.onClick.Invoke();
		Assert.True(TestGame.RunUntil(() => TestGame.Log.Count(l => l.Contains(": connectingDone")) == 2, 15));

		// B1 ends up with rope index 1 and B2 with index 2.
		Assert.Equal(new[] { "Bollard-B1 1", "Bollard-B2 2" }, PlayerRopes().Select(r => r.gobB.name + " " + r.GetIndex()).OrderBy(s => s));
		Assert.All(PlayerRopes(), r => Assert.False(r.isConnecting));
		// Connected lines replace their spawn actions with release actions of the same indices,
		// and the throws do no damage: health stays 100.
		Assert.Empty(Actions("Spawn"));
		Assert.Equal(new[] { "1", "2" }, Actions("Release").Select(a => a.IndexLabel.text).OrderBy(s => s));
		Assert.Equal(new[] { "1", "2" }, MarkerLabels());
		Assert.Equal(100f, Player.Health().GetValue());

		// Tapping a bollard in the world selects and highlights it.
		p.gameObject.SetActive(false);
		TestGame.Run(5);	// the drone's camera settles behind the boat
		var b3 = GameObject.Find("Bollard-B3");
		// The bollard's screen position is fed to touch input as a press and then a release, with
		// a step after each so the game sees both phases.
		Vector3 s = Camera.main.WorldToScreenPoint(b3.transform.position);
		InputFeed.SetTouch(0, new Vector2(s.x, s.y), TouchPhase.Began);
		TestGame.Run(0.1f);
		InputFeed.SetTouch(0, new Vector2(s.x, s.y), TouchPhase.Ended);
		TestGame.Run(0.1f);
		Hilite hilite = Object.FindObjectOfType<Hilite>();
		// The highlight is parented to the tapped bollard.
		Assert.True(hilite != null && hilite.transform.parent == b3.transform);
	}

	[Fact]
	public void ARopeIsAdjustedAtEitherEndAndReleased()
	{
		Ready(3, 0);
		Rope r = Throw("BowStarboard -90");
		string rope = r.gobA.name + "-" + r.gobB.name + ": ";
		var heard = new List<Rope.Message>();
		// lengthChanged is left out so each array holds only this rope's begin and outcome
		// messages.
		Rope.onNotification += (m, x) => { if (x == r && m != Rope.Message.lengthChanged) heard.Add(m); };
		// An adapt started right after the one before waits for the rope's segment cache to be rebuilt.
		Rope.Message[] Adapt(System.Action adapt, float after = 1)
		{
			// after = 0 starts the adapt straight after the previous one, which exercises the wait
			// for the segment cache.
			TestGame.Run(after);
			heard.Clear();
			adapt();
			Assert.True(TestGame.RunUntil(() => heard.Contains(Rope.Message.adaptOk) || heard.Contains(Rope.Message.adaptFailed), 5));
			// The short extra step collects messages sent just after the outcome, such as
			// adaptTooHard after adaptFailed.
			TestGame.Run(0.02f);
			return heard.ToArray();
		}

		// The boat cannot be pulled in that far: the line is too tight, and the adapt times out.
		Assert.Equal(new[] { Rope.Message.adaptBegin, Rope.Message.adaptFailed, Rope.Message.adaptTooHard }, Adapt(() => r.AdaptLengthMeterAtA(-2)));
		// Log order: the line-tight-too-hard signal fires between adaptBegin and adaptFailed.
		Assert.True(At(rope + "adaptBegin") < At("Signal line-tight-too-hard"));
		Assert.True(At("Signal line-tight-too-hard") < At(rope + "adaptFailed"));
		float length = r.Length;
		// Negative meters take rope in and positive meters pay it out, as the length checks around
		// these calls show.
		Assert.Equal(new[] { Rope.Message.adaptBegin, Rope.Message.adaptOk }, Adapt(() => r.AdaptLengthMeterAtB(2), 0));
		Assert.True(r.Length > length);
		length = r.Length;
		// Slack is taken in at A; a cut at the first towed segment also reports adaptTooHard.
		Assert.Equal(new[] { Rope.Message.adaptBegin, Rope.Message.adaptOk, Rope.Message.adaptTooHard }, Adapt(() => r.AdaptLengthMeterAtA(-1)));
		Assert.True(r.Length < length);

		// Release unspawns the rope before it is reported removed, and leaves no RopeSeg-
		// rigidbodies behind.
		Actions("Release").Single().Button.onClick.Invoke();
		Assert.True(TestGame.RunUntil(() => TestGame.Logged(rope + "removed"), 8));
		TestGame.Run(0.1f);
		Assert.True(At(rope + "unspawn") < At(rope + "removed"));
		Assert.Empty(PlayerRopes());
		Assert.Empty(Actions("Release"));
		Assert.DoesNotContain(Object.FindObjectsOfType<Rigidbody>(), b => b.name.StartsWith("RopeSeg-"));
	}

	[Fact]
	public void TheSceneRopeHoldsTheBuoyAtTheBollardWithARopeCollider()
	{
		Boot();
		// The Test scene spawns one rope of its own, within a second of loading.
		Assert.True(TestGame.RunUntil(() => Rope.spawnedRopes.Count > 0, 1));
		Rope r = Rope.spawnedRopes.Single();
		GameObject bollard = GameObject.Find("Bollard-B3"), buoy = GameObject.Find("Buoy-M1");
		float length = Vector3.Distance(bollard.transform.position, buoy.transform.position);

		Assert.IsType<FixedRopeTowing>(r);
		Assert.Equal(Rope.Owner.Scene, r.owner);
		Assert.Same(bollard, r.gobA);
		Assert.Same(buoy, r.gobB);
		// The rope is fixed to the buoy and hinged on the bollard; it is not a player line, so the
		// boat has no mounted lines.
		Assert.Same(buoy.GetComponent<Rigidbody>(), r.GetComponent<FixedJoint>().connectedBody);
		Assert.Same(bollard.GetComponent<Rigidbody>(), r.GetComponent<HingeJoint>().connectedBody);
		Assert.Empty(Player.GetMountedLines());

		TestGame.Run(3);
		// After 3 s the buoy keeps within 0.3 m of its starting distance, and the solid collider
		// is 3.5 to 4.5 m shorter than that distance.
		Assert.InRange(Vector3.Distance(bollard.transform.position, buoy.transform.position), length - 0.3f, length + 0.3f);
		BoxCollider collider = r.GetComponent<BoxCollider>();
		Assert.False(collider.isTrigger);
		Assert.InRange(collider.size.z, length - 4.5f, length - 3.5f);
		// The line is drawn starting at the bollard's position.
		Assert.Equal(bollard.transform.position, r.GetComponent<LineRenderer>().GetPosition(0));
	}

	[Fact]
	public void ATiedBoatAtRestInTheBerthIsBerthedAndTheGameEnds()
	{
		Ready();
		var area = Object.FindObjectOfType<TriggerArea>();
		var queue = Object.FindObjectOfType<UIMessage>().queue;
		// Ready's default position lies inside the berth area, so entering it has fired
		// berth-enter and queued the berth help.
		Assert.True(TestGame.Logged("Signal berth-enter"));
		Assert.Contains(Player.GetBoatFloat().gameObject, area.InsideMe);
		Assert.Contains(queue, m => m.key == "help.scene.test.berth");

		var p = OpenPanel();
		Tap(p, "BowStarboard -90");
		Tap(p, "SternStarboard -90");
		TestGame.Run(0.1f);
		Actions("Spawn")[0].Button.onClick.Invoke();
		TestGame.Run(0.1f);
		Actions("Spawn")[0].Button.onClick.Invoke();
		// Up to 20 s for both lines to connect and the berth checks to end the game.
		Assert.True(TestGame.RunUntil(() => AppControl.Instance().GameState == AppControl.State.Ended, 20));
		Assert.True(TestGame.Logged("[UITop] Well berthed! The boat is secured."));

		// The checks run in turn: lines first, then the speed, which settles while the boat lies still.
		Assert.True(Player.GetBoatFloat().EnginesAreIdle());
		Assert.True(At("Signal berth-lines-needed") < At("Signal berth-speed-to-high"));
		Assert.True(TestGame.Logged("[UITop] You need 2 lines to secure the boat."));
		Assert.True(At("Signal berth-speed-to-high") < At("Signal berth-done"));
		Assert.Equal(2, Player.GetMountedLines().Count);
		Assert.Equal(100f, Player.Health().GetValue());

		// The area's help reset is saved with it.
		var saved = new SimpleJSON.JSONClass();
		// A request, receive, request round trip shows Reset is written and read back under the
		// same key.
		area.OnRequestJson(saved);
		saved["Reset"].AsInt = 1;
		area.OnReceiveJson(saved);
		saved = new SimpleJSON.JSONClass();
		area.OnRequestJson(saved);
		Assert.Equal(1, saved["Reset"].AsInt);
	}
}
