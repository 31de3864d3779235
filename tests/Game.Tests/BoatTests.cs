/*
 * Runs the boat through whole scenarios in a booted game. Each test boots with TestGame and moves
 * simulated time forward with Run or RunUntil. It drives the boat by setting BProp values,
 * dispatching named commands or feeding single-finger touches, then asserts on transforms, props,
 * log lines and UI objects. The static helpers keep no state of their own; they look up the Player
 * object and props again on every call, so they only work after a boot and always see the current
 * boat. StartAtHelm is the usual first step. Buy lets StandInStore sell only for its own duration
 * and resets it in finally, so later purchases fail again.
 */
using System.IO;
using System.Linq;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class BoatTests
{
	readonly ITestOutputHelper output;
	public BoatTests(ITestOutputHelper output) { this.output = output; }

	/// <summary>
	/// Looked up again on every use, so after a second boot this sees the new scene's boat.
	/// </summary>
	static Transform Boat => GameObject.Find("Player").transform;
	static float Heading => Boat.eulerAngles.y;
	/// <summary>
	/// Signed shortest angle from from to the current heading, in -180..180: from 350 to a heading
	/// of 10 gives 20, and positive means clockwise seen from above.
	/// </summary>
	static float Turned(float from) => Mathf.DeltaAngle(from, Heading);
	/// <summary>
	/// Height of the transform's origin above the ocean surface at its x and z; a negative value
	/// means it is under water.
	/// </summary>
	static float AboveWater(Transform t) => t.position.y - Ocean.Singleton.GetWaterHeightAtLocation2(t.position.x, t.position.z);
	static BProp Prop(string name) => BProp.Use(name);
	/// <summary>
	/// The chained assignment gives both engines the same throttle.
	/// </summary>
	static void Throttles(float v) => Prop("BoatThrottle0").asFloat = Prop("BoatThrottle1").asFloat = v;
	/// <summary>
	/// One Euler angle (axis 0, 1 or 2) mapped into -180..180, so a raw 350 reads as -10.
	/// </summary>
	static float Angle(string name, int axis) => Mathf.DeltaAngle(0, GameObject.Find(name).transform.eulerAngles[axis]);
	static GameObject Find(string name) => WorldTool.FindGameObjectIncludingInactive(name);
	static Vector2 OnScreen(string name) => Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position);
	static void Dispatch(params string[] command) => SignalPayloadDispatch.CreateFromStrings(command).Execute();
	/// <summary>
	/// True as soon as either of the two engines reports damage.
	/// </summary>
	static bool Broken => BoatFloat.GetCurrent().engineDamaged(0) || BoatFloat.GetCurrent().engineDamaged(1);

	// Boots the game, waits until the scene lets the boat go and takes the helm.
	static string StartAtHelm(string dataDir = null)
	{
		dataDir = TestGame.Boot(dataDir: dataDir);
		// Both waits must pass before EnterHelm: first the spawn log line, then the rigidbody
		// leaving kinematic mode.
		Assert.True(TestGame.RunUntil(() => TestGame.Logged("Player at")));
		Assert.True(TestGame.RunUntil(() => !Boat.GetComponent<Rigidbody>().isKinematic));
		Dispatch("EnterHelm");
		TestGame.Run(1);
		return dataDir;
	}

	/// <summary>
	/// Always sets touch id 1 and advances exactly one frame, so each call is one frame of input.
	/// </summary>
	static void Touch(Vector2 at, TouchPhase phase) { InputFeed.SetTouch(1, at, phase); Loop.Step(); }

	// Ends with a pause longer than a double tap.
	static void Drag(Vector2 from, Vector2 by, bool end = true)
	{
		Touch(from, TouchPhase.Began);
		// Ten Moved frames in equal tenths end exactly at from+by; with by (-120, 0) each step is
		// 12 pixels.
		for (int i = 1; i <= 10; i++) Touch(from + by * (i / 10f), TouchPhase.Moved);
		// With end false the finger stays down, and the caller must send Ended itself.
		if (!end) return;
		Touch(from + by, TouchPhase.Ended);
		TestGame.Run(0.4f);
	}

	static void Buy(string feature)
	{
		StandInStore.PurchasesSucceed = true;
		// The finally block resets PurchasesSucceed even when the purchase call throws.
		try { Purchaser.instance.BuyProductID(feature); TestGame.Run(0.5f); }
		finally { StandInStore.PurchasesSucceed = false; }
	}

	// Teleports the boat and runs it with both throttles at power.
	static void Go(string x, string z, string heading, float power, float seconds)
	{
		// Commands take only strings, so coordinates and heading arrive as text.
		Dispatch("TeleportPlayer", x, z, heading);
		TestGame.Run(0.5f);
		Throttles(power);
		TestGame.Run(seconds);
	}

	[Fact]
	public void TheBoatSettlesAtItsWaterlineAndTheDockAndBuoyFloat()
	{
		StartAtHelm();
		Transform dock = GameObject.Find("Dock-D1").transform, buoy = GameObject.Find("Buoy-M1").transform;
		Vector3 start = Boat.position;
		// Both start outside any expected height, so the first sample sets both.
		float low = 9, high = -9;
		for (int i = 0; i < 10; i++)
		{
			TestGame.Run(0.5f);
			// Checked at every half-second sample over five seconds, not only at the end.
			Assert.InRange(AboveWater(Boat), 0.4f, 0.6f);
			Assert.True(Vector3.Angle(Boat.up, Vector3.up) < 4, "tilt " + Boat.eulerAngles);
			Assert.InRange(AboveWater(dock), 0.1f, 0.9f);
			Assert.InRange(AboveWater(buoy), -0.3f, 0.3f);
			low = Mathf.Min(low, dock.position.y);
			high = Mathf.Max(high, dock.position.y);
		}
		// The boat must drift under 0.5 units, while the dock must move by over 0.05, which shows
		// it follows the waves.
		Assert.True(Vector3.Distance(start, Boat.position) < 0.5f);
		Assert.True(high - low > 0.05f, "the dock rises and falls with the water");
	}

	[Fact]
	public void ThrottleLeversDraggedLeftDriveAheadRightAsternAndADoubleTapStops()
	{
		StartAtHelm();
		Vector3 start = Boat.position;
		// A 120-pixel drag to the left puts each lever at full ahead (1), with its model tilted
		// about 75 degrees about x.
		Drag(OnScreen("Throttle0"), new Vector2(-120, 0));
		Drag(OnScreen("Throttle1"), new Vector2(-120, 0));
		Assert.Equal(1f, Prop("BoatThrottle0").asFloat);
		Assert.Equal(1f, Prop("BoatThrottle1").asFloat);
		Assert.InRange(Angle("Throttle0", 0), 73f, 77f);
		TestGame.Run(4);
		// Four seconds at full ahead must carry the boat over 4 units along +z with under 3
		// degrees of turn, so heading 0 points along +z.
		Assert.True(Boat.position.z - start.z > 4, "moved " + (Boat.position - start));
		Assert.InRange(Turned(0), -3f, 3f);

		// Dragging 240 right from full ahead passes zero and ends at full astern (-1).
		Drag(OnScreen("Throttle0"), new Vector2(240, 0));
		Assert.Equal(-1f, Prop("BoatThrottle0").asFloat);
		Assert.InRange(Angle("Throttle0", 0), -77f, -73f);

		// A touch begun and ended in one frame and then begun again is a double tap. Throttle 1
		// reads 0 despite the 30-pixel move in the second touch, and throttle 0 keeps its -1.
		Vector2 lever = OnScreen("Throttle1");
		Touch(lever, TouchPhase.Began);
		Touch(lever, TouchPhase.Ended);
		Touch(lever, TouchPhase.Began);
		Touch(lever + new Vector2(-30, 0), TouchPhase.Moved);
		Touch(lever + new Vector2(-30, 0), TouchPhase.Ended);
		Assert.Equal(0f, Prop("BoatThrottle1").asFloat, 4);
		Assert.Equal(-1f, Prop("BoatThrottle0").asFloat);
	}

	[Fact]
	public void ThrottleDragMovesTheBoatAndTheWheelsTurnIt()
	{
		StartAtHelm();
		Vector3 p0 = Boat.position;
		float h0 = Heading;
		Drag(OnScreen("Throttle0"), new Vector2(-120, 0));
		Drag(OnScreen("Throttle1"), new Vector2(-120, 0));
		TestGame.Run(4);
		Vector3 p1 = Boat.position;
		float h1 = Heading;
		output.WriteLine($"throttles ahead: position {p0} -> {p1}, heading {h0:F1} -> {h1:F1}");
		Assert.True(p1.z - p0.z > 4);

		// A clockwise drag over the top of the wheel model turns to starboard; its moves are no double tap.
		bool doubleTap = false;
		// With |= the flag stays true once any notification is a double tap.
		MultiTouchControl.onNotification += t => doubleTap |= t.isDoubleTap;
		// Starts 20 pixels left of and 40 above the wheel's screen point, then drags 250 to the
		// right.
		Drag(OnScreen("Wheel") + new Vector2(-20, 40), new Vector2(250, 0));
		Assert.False(doubleTap);
		float ruder = Prop("BoatRuder").asFloat;
		Assert.True(ruder > 0.5f, "rudder " + ruder);
		// The wheel model turns about z by -170 degrees per unit of rudder, within 3: a rudder of
		// 0.8 gives about -136.
		Assert.InRange(Angle("Wheel", 2), -ruder * 170 - 3, -ruder * 170 + 3);
		TestGame.Run(4);
		output.WriteLine($"wheel turned: position {p1} -> {Boat.position}, heading {h1:F1} -> {Heading:F1}");
		Assert.True(Turned(h1) > 15, "turned " + Turned(h1));
		// Held over, with its fenders hung at its sides, it goes on turning.
		Assert.NotEmpty(BoatFloat.GetCurrent().GetFenders());
		// The rudder stays where the drag left it, so another 8 seconds must add more than 35
		// degrees.
		float h2 = Heading;
		TestGame.Run(8);
		output.WriteLine($"rudder held: heading {h2:F1} -> {Heading:F1}");
		Assert.True(Turned(h2) > 35, "turned on " + Turned(h2));

		// The same over the top of the screen wheel; reversed while the camera looks behind.
		Dispatch("TeleportPlayer", "-6", "-10", "0");
		// The screen point (1150, 200) is used as the top of the screen wheel; a 60-pixel drag
		// right must give a rudder above 0.2.
		Vector2 top = new Vector2(1150, 200);
		Drag(top, new Vector2(60, 0));
		Assert.True(Prop("BoatRuder").asFloat > 0.2f);
		UIWheel.SetReverseRuderActive(true);
		// The finger stays down for 2 seconds, and the camera must end up looking more than 100
		// degrees away from the bow.
		Drag(new Vector2(400, 500), new Vector2(150, 0), false);
		TestGame.Run(2);
		Touch(new Vector2(550, 500), TouchPhase.Ended);
		Assert.True(Vector3.Angle(Camera.main.transform.forward, Boat.forward) > 100);
		Dispatch("TeleportPlayer", "-6", "-10", "0");
		Drag(top, new Vector2(60, 0));
		// The same drag as before now gives a rudder below -0.2.
		Assert.True(Prop("BoatRuder").asFloat < -0.2f);
	}

	[Fact]
	public void PropWalkTurnsTheBoatAsternAndTheKeelResistsIt()
	{
		StartAtHelm();
		// Three runs of 2.5 seconds at full astern from the same spot, each a pair (prop walk,
		// keel length). With no prop walk the turn is within 1 degree. Prop walk 0.5 with a 0 keel
		// turns over 5 degrees. Keel 1 must still turn over 1 degree but under 70 percent of the
		// second run: if that run gave 10, this one must give under 7.
		float[] turned = new[] { (0f, 0.3f), (0.5f, 0f), (0.5f, 1f) }.Select(c =>
		{
			Prop("BoatPropWalkIntensity").asFloat = c.Item1;
			Prop("BoatKeelLength").asFloat = c.Item2;
			Go("-6", "-10", "0", -1, 2.5f);
			return Turned(0);
		}).ToArray();
		Assert.InRange(turned[0], -1f, 1f);
		Assert.True(turned[1] > 5);
		Assert.True(turned[2] > 1 && turned[2] < turned[1] * 0.7f);
	}

	[Fact]
	public void BoatSettingsAreSavedAndRestoredOnTheNextStart()
	{
		string dir = TestGame.Boot();
		Assert.True(TestGame.RunUntil(() => TestGame.Logged("Player at")));
		// The default prop walk is 0.2.
		Assert.Equal(0.2f, Prop("BoatPropWalkIntensity").asFloat, 3);
		// Bought before the page opens. Afterwards a prop walk slider at 1 reads back as 0.5 in
		// the prop, while the keel's 0.8 comes through unchanged.
		Buy("propwalk");
		GameObject settings = Find("Panel_Settings"), page = Find("SettingsBoat");
		UIPanel_Settings.Activate(page);
		TestGame.Run(0.5f);
		Assert.True(page.activeInHierarchy);
		Find("UIPropWalkSlider").GetComponent<Slider>().value = 1;
		Find("UIKeelLengthSlider").GetComponent<Slider>().value = 0.8f;
		Assert.Equal(0.5f, Prop("BoatPropWalkIntensity").asFloat, 3);
		settings.SetActive(false);
		// The file is read right after the panel is hidden, with no frame run in between.
		Assert.Contains("KeelLength", File.ReadAllText(Path.Combine(dir, "settings.json")));

		// A second boot with the same data directory must restore both values from settings.json.
		TestGame.Boot(dataDir: dir);
		Assert.True(TestGame.RunUntil(() => TestGame.Logged("Player at")));
		Assert.Equal(0.5f, Prop("BoatPropWalkIntensity").asFloat, 3);
		Assert.Equal(0.8f, Prop("BoatKeelLength").asFloat, 3);
	}

	[Fact]
	public void ThrustersShowForThePaidFeatureAndTurnTheBowWhileHeld()
	{
		StartAtHelm();
		GameObject control = Find("UIThruster");
		Assert.False(control.activeSelf);
		Buy("thrusters");
		Assert.True(control.activeSelf);

		// Left half: bow to port, released on Ended; right half: to starboard, released on Canceled.
		foreach (var (x, end, sign) in new[] { (560, TouchPhase.Ended, -1), (720, TouchPhase.Canceled, 1) })
		{
			float h0 = Heading;
			Touch(new Vector2(x, 60), TouchPhase.Began);
			TestGame.Run(2);
			Touch(new Vector2(x, 60), end);
			// held is the turn during the 2-second hold. After 2 more seconds, the next 2 must
			// turn under a third of it: a held turn of 9 allows under 3.
			float held = Turned(h0);
			TestGame.Run(2);
			float h1 = Heading;
			TestGame.Run(2);
			Assert.True(held * sign > 4, "held " + held);
			Assert.True(Mathf.Abs(Turned(h1)) < Mathf.Abs(held) / 3, "after release " + Turned(h1));
		}

		// Once the control is gone, a change of the feature no longer reaches it.
		Object.DestroyImmediate(control);
		Buy("thrusters");
		Assert.False(TestGame.Logged("MissingReferenceException"));
	}

	[Fact]
	public void CompassAndInstrumentsFollowTheBoat()
	{
		// The card points north even when the boat heads east as the compass starts.
		TestGame.Boot();
		// Set before any frame runs, so the compass starts with the boat heading east.
		Boat.eulerAngles = new Vector3(0, 90, 0);
		TestGame.Run(0.5f);
		Assert.InRange(Mathf.DeltaAngle(0, GameObject.Find("CompassCard").transform.eulerAngles.y), -1f, 1f);

		StartAtHelm();
		Transform compass = GameObject.Find("CompassCard").transform;
		// north is the card's yaw once at the helm. After a turn of over 20 degrees at full
		// throttle and full rudder, the card must stay within 5 degrees of it.
		float north = compass.eulerAngles.y;
		Throttles(1);
		Prop("BoatRuder").asFloat = 1;
		TestGame.Run(5);
		Assert.True(Turned(0) > 20, "turned " + Turned(0));
		Assert.InRange(Mathf.DeltaAngle(north, compass.eulerAngles.y), -5f, 5f);

		Vector3 v = Boat.GetComponent<Rigidbody>().velocity;
		// Horizontal speed to one decimal in invariant culture. Only the integer part is compared,
		// followed by the size tag: 3.4 gives "3.<size=40>".
		string speed = new Vector2(v.x, v.z).magnitude.ToString("F1", CultureInfo.InvariantCulture);
		Assert.StartsWith(speed.Split('.')[0] + ".<size=40>", GameObject.Find("InstrumentSpeedText").GetComponent<TextMesh>().text);
		// Full power: the rpm pointer 180 degrees from its rest at 123.
		Assert.InRange(Angle("pointer_rpm", 2), -60f, -54f);
		// The temperature pointer's z must sit more than 2 degrees below 115.
		Assert.True(Mathf.DeltaAngle(115, GameObject.Find("pointer_temp").transform.localEulerAngles.z) < -2);
		Assert.NotEqual("", GameObject.Find("text_wind").GetComponent<TextMesh>().text);
		float wind = GameObject.Find("pointer_wind").transform.localEulerAngles.z;
		// The wind pointer's z and the Verklicker's y must be opposite angles, within half a
		// degree.
		Assert.InRange(Mathf.DeltaAngle(-wind, GameObject.Find("Verklicker").transform.localEulerAngles.y), -0.5f, 0.5f);
	}

	[Fact]
	public void HitsOnTheHullAndPropellerDamageTheBoatUntilTheGameEnds()
	{
		StartAtHelm();
		Health health = Player.Health();
		Transform bar = Find("UIHealthbar").transform.Find("Bar");
		// Two scratches at different places are listed each, or once when consolidated.
		health.TrackDamageScratch(0.001f, Vector3.forward);
		health.TrackDamageScratch(0.001f, Vector3.back);
		// Without consolidation each scratch gives one summary line; with true the two become one.
		Assert.Equal(2, health.GetSummary().Length);
		Assert.Single(health.GetSummary(true));
		// The dock's side is at x 8.5, the bow 4.5 m ahead of the boat's centre.
		Go("3.5", "-5", "90", 0.08f, 4);
		Assert.Contains("The hull got scratched.", health.GetSummary());
		Assert.InRange(health.GetValue(), 99f, 99.99f);

		// From x -2 the bow starts at 2.5, 6 units from the dock, and at full ahead the hit leaves
		// 20 to 80 health.
		Go("-2", "-5", "90", 1, 4);
		Assert.InRange(health.GetValue(), 20f, 80f);
		Assert.True(TestGame.Logged("[Label] Crash!"));	// the close-up of the impact
		// The bar's x scale is health divided by 100: 50 gives 0.5.
		Assert.Equal(health.GetValue() / 100, bar.localScale.x, 3);
		Assert.False(Broken);
		Assert.Equal(AppControl.State.Running, AppControl.Instance().GameState);

		// Heading 270 at full astern drives the stern toward the dock. Go runs no time here, so
		// RunUntil waits up to 8 seconds for engine damage.
		Go("-2", "-5", "270", -1, 0);
		Assert.True(TestGame.RunUntil(() => Broken, 8));
		Assert.Contains(Find("UIMessages").GetComponent<UIMessage>().queue, m => m.key == "msg.propeller.broken");
		Assert.Contains("The propeller hit something.", health.GetSummary());
		TestGame.Run(0.5f);
		Assert.Equal(0f, bar.localScale.x);
		// Broken engines must take the bar to 0 and end the game.
		Assert.Equal(AppControl.State.Ended, AppControl.Instance().GameState);
	}

	[Fact]
	public void DispatchCommandsMoveTheBoatAndItsMessagesAreSent()
	{
		TestGame.Boot();
		var heard = new System.Collections.Generic.List<BoatMessage>();
		// Subscribed before any frame runs, so the Spawned message is caught.
		BoatFloat.onNotification += (msg, boat) => heard.Add(msg);
		Assert.True(TestGame.RunUntil(() => heard.Contains(BoatMessage.Spawned), 1));
		Assert.True(TestGame.RunUntil(() => !Boat.GetComponent<Rigidbody>().isKinematic && TestGame.Logged("Player at")));

		// The top view is made when a panel showing it opens after the boat spawned.
		GameObject linePanel = Find("Panel_Line");
		linePanel.GetComponent<UIPanel>().Show();
		// The panel's image must show the snapshot camera's own render texture.
		Assert.Same(linePanel.GetComponentInChildren<RawImage>().texture, Find("SnapshotCamera").GetComponent<Camera>().targetTexture);
		linePanel.SetActive(false);

		Throttles(-1);
		Prop("BoatRuder").asFloat = 0.5f;
		// Reverse throttle with half rudder must give Backward within 5 seconds, and full ahead
		// must give Forward within 8.
		Assert.True(TestGame.RunUntil(() => heard.Contains(BoatMessage.Backward), 5));
		Throttles(1);
		Assert.True(TestGame.RunUntil(() => heard.Contains(BoatMessage.Forward), 8));

		heard.Clear();
		Dispatch("TeleportPlayer", "2", "-20", "45");
		TestGame.Run(0.1f);
		Assert.Contains(BoatMessage.Teleported, heard);
		// Teleport coordinates are local to the scene origin, so the expected spot goes through
		// it; only x and z are compared.
		Vector3 spot = SOLVIRAScene.GetSceneOrigin().TransformPoint(new Vector3(2, 0, -20));
		Assert.True(new Vector2(spot.x - Boat.position.x, spot.z - Boat.position.z).magnitude < 0.1f);
		Assert.Equal(45f, Heading, 0);
		// A teleport leaves throttle and rudder at 0 and the engines idle.
		Assert.Equal(0f, Prop("BoatThrottle0").asFloat);
		Assert.Equal(0f, Prop("BoatRuder").asFloat);
		Assert.True(BoatFloat.GetCurrent().EnginesAreIdle());

		// The arguments 0.5 and 1 must put the camera at the boat's local point (0.5, 2, -1),
		// within 0.1.
		Dispatch("EnterHelm", "0.5", "1");
		TestGame.Run(3);
		Assert.Equal(HookType.helm, CameraControl.GetHookedOnto());
		Assert.True((Camera.main.transform.position - Boat.TransformPoint(new Vector3(0.5f, 2, -1))).magnitude < 0.1f);
	}
}
