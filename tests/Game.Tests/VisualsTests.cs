/*
 * Drives the booted game through frames and checks what the player sees and hears: camera and
 * drone placement, close-up snapshots, crash effects, markers, weather, sound, the chart and
 * plotter, and some small display components. Each test starts with Boot, which may store
 * preferences and boot again, then advances time with Run, RunUntil or Loop.Step, feeds touches,
 * properties and signals, and asserts on scene objects found by name. The helpers above the tests
 * look objects up again on every call, so they follow whatever the scene holds at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class VisualsTests
{
	static Transform Boat => GameObject.Find("Player").transform;
	static Transform Drone => GameObject.Find("Drone").transform;
	static Transform Cam => Camera.main.transform;
	/// <summary>
	/// Returns the angle in degrees between the camera's forward axis and the direction to the
	/// boat, so 0 means the boat sits dead centre.
	/// </summary>
	static float LookOff(Transform cam) => Vector3.Angle(cam.forward, Boat.position - cam.position);
	static void Dispatch(params string[] args) => SignalPayloadDispatch.CreateFromStrings(args).Execute();
	/// <summary>
	/// Sources are matched by their full object name; FirstOrDefault yields null when none matches,
	/// and the callers then fail on the null.
	/// </summary>
	static AudioSource Source(string sample) => Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.name == "Audio-Audio/" + sample);
	static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();
	static void Run(float seconds) => TestGame.Run(seconds);

	// Boots again in the same data folder after storing preferences.
	static void Boot(string dir = null, System.Action prefs = null)
	{
		// TestGame.Boot returns the data folder it used, so the second boot reuses that folder and
		// reads the preferences just saved.
		dir = TestGame.Boot(null, dir);
		if (prefs != null) { prefs(); Preferences.Save(); TestGame.Boot(null, dir); }
		// Seeding after the last boot makes every random draw during the test follow the same
		// sequence on each run.
		Random.InitState(9);
	}

	/// <summary>
	/// Checks the start view on the drone, switching to the helm and back, drag turning, blur, the
	/// behind message and a tap at the helm.
	/// </summary>
	[Fact]
	public void CameraRidesTheDroneOrTheHelmTurnsByDragAndBlurs()
	{
		Boot(null, () => { Preferences.SetBool("GyroActive", false); Preferences.SetFloat("GyroSpeed", 4); });
		var msgs = new List<CameraMessage>();
		CameraControl.onNotification += (m, c) => msgs.Add(m);
		Run(2.5f);
		Assert.True(!Input.gyro.enabled && CameraControl.GyroSpeed == 4 && Cam.parent == Drone);
		// Subset passes when every message seen is one of these three, so any other camera message
		// raised during start fails the test.
		Assert.Subset(msgs.ToHashSet(), new HashSet<CameraMessage> { CameraMessage.HeightChanged, CameraMessage.PositionCHanged, CameraMessage.BehindEnd });

		PresentationMode.Instance.SetMode(PresentationMode.ViewMode.VR);
		Run(1);
		Assert.Equal(HookType.helm, CameraControl.GetHookedOnto());
		// In VR the camera must sit within half a unit of the boat's walking position at the
		// origin of the deck.
		Assert.True((Cam.position - Boat.GetComponent<BoatFloat>().GetWalkingWorldPosition(Vector2.zero)).magnitude < 0.5f);
		PresentationMode.Instance.SetMode(PresentationMode.ViewMode.Static);
		Run(1.5f);
		Assert.Equal(HookType.drone, CameraControl.GetHookedOnto());

		// A drag in the upper half of the screen turns the view.
		Quaternion before = Cam.rotation;
		for (int i = 0; i <= 9; i++)
		{
			// Ten samples at y 600 go from Began at x 640 through Moved 650..720 to Ended at 730,
			// a 90-pixel drag with one frame stepped for each.
			InputFeed.SetTouch(0, new Vector2(640 + 10 * i, 600), i == 0 ? TouchPhase.Began : i < 9 ? TouchPhase.Moved : TouchPhase.Ended);
			Loop.Step();
		}
		Assert.True(TestGame.Logged("Signal camera-rotate-begin") && TestGame.Logged("Signal camera-rotate-end"));
		Assert.True(Quaternion.Angle(before, Cam.rotation) > 10);

		var overlay = Cam.GetComponent<ScreenOverlay>();
		CameraControl.Blur();
		Run(0.6f);
		// Intensity is compared exactly, so the blur must have fully reached 0.5 within the 0.6
		// seconds.
		Assert.True(overlay.enabled && overlay.intensity == 0.5f);
		CameraControl.Unblur();
		Run(0.6f);
		Assert.False(overlay.enabled);

		// Turned about, the boat shows its bow to the camera.
		Dispatch("TeleportPlayer", "-6", "-10", "180");
		Run(1.1f);
		// Last takes the most recent of the two behind messages, which must be Behind; it throws
		// if neither was sent.
		Assert.Equal(CameraMessage.Behind, msgs.Last(m => m == CameraMessage.Behind || m == CameraMessage.BehindEnd));

		// After that drag on the drone's view, a tap at the helm brings back no target from the drone.
		PresentationMode.Instance.SetMode(PresentationMode.ViewMode.VR);
		Run(1);
		// A Began and an Ended at the same point one frame apart make a tap.
		for (int i = 0; i < 2; i++) { InputFeed.SetTouch(0, new Vector2(640, 600), i == 0 ? TouchPhase.Began : TouchPhase.Ended); Loop.Step(); }
		Assert.Null(Cam.GetComponent<CameraControl>().lookAt);

		// Once the camera is gone, a change of view no longer reaches it.
		Object.DestroyImmediate(Cam.gameObject);
		// The test passes only if this mode change does not throw after the camera object is
		// destroyed.
		PresentationMode.Instance.SetMode(PresentationMode.ViewMode.Static);
	}

	/// <summary>
	/// Checks the drone's flight to the second position, its hover relative to the boat, pausing,
	/// and its move at the result.
	/// </summary>
	[Fact]
	public void DroneCirclesAtTheSecondPositionFollowsTheBoatAndFliesAwayAtTheEnd()
	{
		Boot();
		TestGame.RunUntil(() => TestGame.Logged("scene.loaded"));
		new SOLVIRAScene { StartAtPos2 = true }.LoadFromConfigOrServer("Test", true);
		float top = 0;
		// The lambda keeps the highest height seen until drone-atlocation is logged, with a
		// 6-second limit.
		Assert.True(TestGame.RunUntil(() => { top = Mathf.Max(top, DroneControl.GetLocation().height); return TestGame.Logged("drone-atlocation"); }, 6));
		Assert.Equal(18, top);

		var drone = Drone.GetComponent<DroneControl>();
		// Recomputed on every call because the boat keeps moving: behind the boat along its stern
		// direction and above it, each scaled by the drone's factor times the current location
		// value.
		Vector3 Hover() => Boat.position - Boat.forward * drone.Behind * DroneControl.GetLocation().behind + Vector3.up * drone.Height * DroneControl.GetLocation().height;
		Assert.True(TestGame.RunUntil(() => (Drone.position - Hover()).magnitude < 1.5f, 10));
		Assert.True(LookOff(Cam) < 10);

		// Both throttles at -1 must change the location's behind value to exactly 1.25 within 5
		// seconds.
		BProp.Use("BoatThrottle0").asFloat = BProp.Use("BoatThrottle1").asFloat = -1;
		Assert.True(TestGame.RunUntil(() => DroneControl.GetLocation().behind == 1.25f, 5));

		AppControl.PauseSimulation();
		Run(1);
		// The check is exact, so pausing must zero the drone body's velocity rather than slow it;
		// resuming afterwards lets the remaining steps run.
		Assert.Equal(Vector3.zero, Drone.GetComponent<Rigidbody>().velocity);
		AppControl.ResumeSimulation();

		AppControl.ShowResult();
		Run(2.6f);
		Assert.Equal((5f, 45f), (DroneControl.GetLocation().height, DroneControl.GetLocation().rotation));
	}

	/// <summary>
	/// Checks crash effects, cycling close-ups for two bollards, temporary close-ups, the mood
	/// emoji, a clamped marker and the hilite.
	/// </summary>
	[Fact]
	public void CloseUpsCycleCrashEffectsEmojiMarkersAndHiliteShow()
	{
		Boot();
		Run(2);
		Transform b1 = GameObject.Find("Bollard-B1").transform, b2 = GameObject.Find("Bollard-B2").transform;
		CrashVisualiser.ShowAtPosition(new Vector3(1, 0, 1), CrashVisualiser.Type.Kawoom, Vector3.up);
		GameObject copy = GameObject.Find("CrashEffect(Clone)");
		// The effect is placed one unit along the given normal, so (1,0,1) with up gives (1,1,1).
		Assert.Equal(new Vector3(1, 1, 1), copy.transform.position);

		var closeUp = GameObject.Find("Canvas").transform.Find("CloseUpImage").GetComponent<CloseUpController>();
		Transform view = closeUp.GetComponentInChildren<Camera>(true).transform;
		CloseUpController.MakeSnapshotFor(b1, Boat, "berth.done");
		CloseUpController.MakeSnapshotFor(b2, Boat);
		var seen = new HashSet<Vector3>();
		// The lambda always returns false, so the whole 2.2 seconds run and every position of the
		// close-up camera is collected.
		TestGame.RunUntil(() => { seen.Add(view.position); return false; }, 2.2f);
		// Here the bollard pair must be a subset of the collected positions, so the view visited
		// both bollards.
		Assert.Subset(seen, new HashSet<Vector3> { b1.position, b2.position });
		Assert.True(closeUp.myLabel.text == Localization.StringForKey("berth.done") && LookOff(view) < 1);
		CloseUpController.DisableSnapshotFor(b1, Boat);
		CloseUpController.DisableSnapshotFor(b2, Boat);
		Assert.False(closeUp.gameObject.activeSelf);

		CloseUpController.MakeTemporarySnapshotLookingToPlayer(b1.position, 1, 2, 5, 1, CrashVisualiser.Type.Kawoom);
		Run(0.1f);
		Assert.True(closeUp.gameObject.activeSelf);
		Assert.Equal(b1.position, GameObject.Find("_tmp_target").transform.Find("CrashEffect(Clone)").position);
		Run(2.2f);
		// A GameObject converts to false when Find returns null, so the temporary target must also
		// be gone.
		Assert.False(closeUp.gameObject.activeSelf || GameObject.Find("_tmp_target"));
		// A shorter one during a longer one ends without taking the longer one down.
		CloseUpController.MakeTemporarySnapshotLookingToPlayer(b1.position, 1, 2, 5, 3);
		CloseUpController.MakeTemporarySnapshotLookingToPlayer(b2.position, 1, 2, 5, 1);
		Run(1.5f);
		Assert.True(closeUp.gameObject.activeSelf);
		Run(2);
		Assert.False(closeUp.gameObject.activeSelf);

		CrashVisualiser.ShowAtObject(b2.gameObject, CrashVisualiser.Type.Kawoom, Vector3.up);
		Assert.Equal(b2.position + Vector3.up, b2.Find("CrashEffect(Clone)").position);

		Material emoji = GameObject.Find("Emoji").GetComponent<EmojiController>().EmojiMaterial;
		EmojiController.MakeSnapshotForMood(null, 0.25f);
		// Mood 0.25 with a null target must select the texture with exactly this name.
		Assert.Equal("smil__00020", emoji.mainTexture.name);

		AnnotationClamp marker = Annotation.instance.ClampToTransform(b1, Annotation.ObjectType.Sphere);
		Run(0.2f);
		// The marker keeps the bollard's x and z but takes its height from HoverHeightY.
		Assert.Equal(new Vector3(b1.position.x, Annotation.instance.HoverHeightY, b1.position.z), marker.Marker.transform.position);
		Annotation.instance.UnclampFromTransform(b1);

		Hilite.ShowAt(b2, 1);
		Run(0.3f);
		Transform hilite = b2.GetComponentInChildren<Hilite>().transform;
		// Shown at another bollard while it fades out, it stays shown there.
		Hilite.Hide();
		Run(0.1f);
		Hilite.ShowAt(b1, 1);
		Run(1);
		// The same hilite object is reused: still active and moved under b1 after the fade began
		// at b2.
		Assert.True(hilite.gameObject.activeSelf && hilite.parent == b1);
		Hilite.Hide();
		Run(1);
		Assert.False(hilite.gameObject.activeSelf);
		// Unity's equality reports destroyed objects as null, so unclamping removed the marker and
		// the first crash effect is gone by now.
		Assert.True(marker.Marker == null && copy == null);
	}

	/// <summary>
	/// Checks the scene's wind values, their effect on the ocean, the mist switching on and off,
	/// and the forces on the streamer and a buoy.
	/// </summary>
	[Fact]
	public void SceneWindDrivesWindOceanMistAndTheStreamer()
	{
		Boot();
		var w = WeatherControl.Instance;
		Color water = Ocean.Singleton.waterColor;
		Assert.True(TestGame.RunUntil(() => w.Speed == 6, 5));
		// The loaded scene must give speed 6, gust 3, direction 225 and drift 20.
		Assert.Equal(new[] { 6f, 3, 225, 20 }, new[] { w.Speed, w.Gust, w.Direction, w.Drift });
		Run(2);
		Assert.InRange(w.CurrSpeed, 1, 9);
		// GetWind must equal the back vector turned by the current direction and scaled by the
		// current speed.
		Assert.True((w.CurrDirection * Vector3.back * w.CurrSpeed - w.GetWind()).magnitude < 1e-3f);
		// The squared wind is the wind times the speed, so at speed 5 its length is 25.
		Assert.True((w.GetWind() * w.CurrSpeed - w.GetWindSquared()).magnitude < 1e-2f);
		// The water colour's blue is compared with the value read right after boot, before the
		// wind took effect.
		Assert.True(Ocean.Singleton.waves > 0.1f && Ocean.Singleton.choppy_scale > 40 && Ocean.Singleton.waterColor.b < water.b);

		GameObject mist = GameObject.Find("Weather").GetComponentInChildren<WindMist>(true).gameObject;
		Assert.False(mist.activeSelf);
		w.Speed = 30;
		// UpdateNow applies the new speed at once instead of on the next update.
		w.UpdateNow();
		Run(2.1f);
		Assert.True(mist.activeSelf);
		// Hidden and shown again, the mist's particles start no faster for the same wind.
		var windMist = mist.GetComponent<WindMist>();
		windMist.SetSpeed(30);
		float speed = mist.GetComponent<ParticleSystem>().main.startSpeed.constant;
		windMist.SetSpeed(0);
		windMist.SetSpeed(30);
		// Switching the mist off and on again for the same wind must leave its start speed
		// unchanged rather than adding to it.
		Assert.Equal(speed, mist.GetComponent<ParticleSystem>().main.startSpeed.constant);

		// The streamer's last point is pushed by the wind and blown downwind of the masthead.
		var spion = GameObject.Find("WindSpion").GetComponent<LineRenderer>();
		// Single throws unless exactly one SpionPoint(Clone) carries a constant force.
		Vector3 push = Object.FindObjectsOfType<ConstantForce>().Single(f => f.name == "SpionPoint(Clone)").force;
		Vector3 lee = spion.GetPosition(3) - spion.GetPosition(0);
		// The push must be stronger than 2, within 30 degrees of the wind, and the first-to-last
		// offset must point downwind.
		Assert.True(push.magnitude > 2 && Vector3.Angle(push, w.GetWind()) < 30 && Vector3.Dot(lee, w.GetWind()) > 0);
		Vector3 buoy = GameObject.Find("Buoy-M1").GetComponent<ConstantForce>().force;
		Assert.True(Vector3.Angle(new Vector3(buoy.x, 0, buoy.z), w.GetWind()) < 30);
		Dispatch("TeleportPlayer", "30", "30", "0");
		Run(0.1f);
		// A tenth of a second after the teleport the streamer's end must already be within 6 units
		// of the boat.
		Assert.True((spion.GetPosition(3) - Boat.position).magnitude < 6);

		w.Quiet();
		Run(3);
		Assert.True(w.CurrSpeed < 15 && !mist.activeSelf);
	}

	/// <summary>
	/// Checks mixer volumes from preferences, engine sound following the throttle, one-shot sounds
	/// ending on their own, and the motor stopping at the result.
	/// </summary>
	[Fact]
	public void SoundsFollowTheThrottlePlayAndStopByThemselves()
	{
		Boot(null, () => { Preferences.SetFloat("VolumeEngine", -12); Preferences.SetFloat("VolumeAtmo", -20); });
		Run(2.2f);
		var am = AudioManager.Instance;
		float Mix(string name) { am.AMaster.audioMixer.GetFloat(name, out float v); return v; }
		// The stored preferences must arrive unchanged as mixer values, with the master volume at
		// 0.
		Assert.Equal(new[] { -12f, -20, 0 }, new[] { Mix("VolumeEngine"), Mix("VolumeAtmo"), Mix("MasterVolume") });
		Assert.True(Source("wind").isPlaying);

		var boat = Boat.GetComponent<BoatFloat>();
		// Throttle is only set once the boat's rigidbody is no longer kinematic.
		Assert.True(TestGame.RunUntil(() => !boat.rbody.isKinematic, 8));
		BProp.Use("BoatThrottle0").asFloat = 0.8f;
		Run(1.5f);
		AudioSource motor = Source("motor");
		Assert.True(motor.isPlaying && Mathf.Abs(motor.volume - 0.84f) < 1e-3f && Mathf.Abs(Mix("EngineFilter") - 3600) < 0.1f);
		float loud = motor.time;
		BProp.Use("BoatThrottle0").asFloat = 0;
		Run(2);
		// At zero throttle the motor keeps playing quieter, and its playback position must be
		// earlier than the one taken at 0.8.
		Assert.True(motor.isPlaying && motor.volume < 0.21f && motor.time < loud);

		boat.SetThrusterActive(BoatThrusterType.Bow, true, 1);
		am.PlayClack(1); am.PlayCrash(1, Vector3.zero); am.PlayScratch(0.5f, Vector3.zero); am.PlayFenderSqueeze(0.5f, Vector3.zero);
		var once = new[] { "thruster", "clack", "crash", "scratch", "fender" };
		// Passing the name as the message shows which source failed.
		Assert.All(once, n => Assert.True(Source(n).isPlaying, n));
		boat.SetThrusterActive(BoatThrusterType.Bow, false, 0);
		Run(2.5f);
		Assert.All(once, n => Assert.False(Source(n).isPlaying, n));

		AppControl.ShowResult();
		Run(4);
		// Besides the motor stopping, no InvalidOperationException may appear in the log during
		// the result.
		Assert.False(motor.isPlaying || TestGame.Logged("InvalidOperationException"));
	}

	/// <summary>
	/// Checks the chart camera's start values and its following of the boat, the plotter's open and
	/// zoom, and the chart in saved scenes.
	/// </summary>
	[Fact]
	public void ChartCameraFollowsTheBoatAndThePlotterCyclesAndZooms()
	{
		Boot();
		TestGame.RunUntil(() => TestGame.Logged("scene.loaded"));
		Camera chart = NauticalChart.Instance.MyCamera;
		Assert.Equal((30f, 80f), (chart.orthographicSize, chart.transform.position.y));
		Dispatch("TeleportPlayer", "12", "-30", "90");
		Run(2.1f);
		Assert.Equal(new Vector2(12, -30), new Vector2(chart.transform.position.x, chart.transform.position.z));
		// The yaw is accepted between 60 and 80, not the 90 of the teleport.
		Assert.InRange(chart.transform.eulerAngles.y, 60, 80);

		var plotter = GameObject.Find("Plotter");
		GameObject zoom = plotter.GetComponent<Plotter>().ZoomSlider;
		Assert.False(zoom.activeSelf);
		plotter.GetComponent<Button>().onClick.Invoke();
		Assert.True(zoom.activeSelf && plotter.GetComponent<RectTransform>().sizeDelta == new Vector2(600, 600));
		zoom.GetComponent<Slider>().value = 1;
		// No frame runs between setting the slider and this check, so the size must change in the
		// same call.
		Assert.Equal(67.5f, chart.orthographicSize);
		Assert.True(TestGame.Logged("Signal plotter-tap") && TestGame.Logged("Signal plotter-zoom-tap"));

		SOLVIRAScene.GetCurrent().Save();
		Assert.True(TestGame.Logged("\"ChartCamera\"") && TestGame.Logged("67.5"));

		// Once the chart is gone, the scene is saved without it.
		Object.DestroyImmediate(NauticalChart.Instance.gameObject);
		// Clearing the log keeps the first save's entries from satisfying the check after the
		// chart is destroyed.
		TestGame.Log.Clear();
		SOLVIRAScene.GetCurrent().Save();
		Assert.False(TestGame.Logged("\"ChartCamera\""));
	}

	/// <summary>
	/// Builds small components by hand and checks flashing, bobbing, fading, normal flipping,
	/// following, object selection, terrain and ocean settings, and remote control.
	/// </summary>
	[Fact]
	public void TheRestFlashBobFadeFlipFollowSwitchAndSteerRemotely()
	{
		Boot();
		Run(1.1f);
		var lamp = new GameObject("Lamp");
		lamp.transform.SetParent(new GameObject("Lighthouse").transform);
		lamp.transform.parent.gameObject.AddComponent<Lighthouse>();
		Transform flicker = Make<FastFlicker>("Flicker").transform, point = Make<MovementPoint>("Point").transform;
		var blink = Make<SoftBlink>("Blink");
		blink.Target = blink.gameObject.AddComponent<RawImage>();
		blink.LowAlpha = 0.2f;
		// Three vertices at the origin with upward normals are enough to see the normals and
		// winding flip.
		var mesh = new Mesh { vertices = new Vector3[3], normals = new[] { Vector3.up, Vector3.up, Vector3.up }, triangles = new[] { 0, 1, 2 } };
		var flip = Make<ReverseNormals>("Sky").GetComponent<MeshFilter>();
		flip.sharedMesh = mesh;
		var target = new GameObject("Target").transform;
		target.position = new Vector3(10, 0, 10);
		var follow = Make<SmoothFollow>("Follower");
		follow.target = target;
		var dev = Make<DevTestParameters>("Dev");
		var devImage = dev.gameObject.AddComponent<RawImage>();
		// ThrottleRenderer must exist before RemoteControl is made, since the remote ends up
		// parented under it.
		new GameObject("ThrottleRenderer");
		Make<NetworkHost>("NetworkHost");
		var remote = Make<RemoteControl>("Remote");

		(bool, float, float, float) Now() => (lamp.activeSelf, flicker.localPosition.y, point.localPosition.y, blink.Target.color.a);
		Run(0.3f);
		var early = Now();
		Run(1.5f);
		var late = Now();
		Assert.True(early.Item1 && !late.Item1);
		Assert.True(early.Item2 != late.Item2 && early.Item3 != late.Item3 && early.Item4 != late.Item4);
		// Reading MeshFilter.mesh gives the filter's own mesh instance, so the flip must not
		// change the shared mesh's normals.
		Assert.True(flip.mesh.normals[0] == Vector3.down && mesh.normals[0] == Vector3.up);
		// Winding 0,1,2 becomes 1,0,2, turning the triangle to face the other way.
		Assert.Equal(new[] { 1, 0, 2 }, flip.mesh.triangles);
		// The follower must settle within one unit of the point 3 up and 3 back in the target's
		// local space.
		Assert.True((follow.transform.position - target.TransformPoint(0, 3, -3)).magnitude < 1);

		var selector = Make<ActiveSelectorRenderer>("Selector");
		selector.Light = Make<Light>("Light");
		selector.Camera = Make<Camera>("Camera");
		selector.Objects = new[] { lamp, target.gameObject };
		selector.HiliteObject(1);
		// The new light sits at the origin, so its forward must point at the target's world
		// position; the selector camera ends disabled.
		Assert.True(Vector3.Angle(selector.Light.transform.forward, target.position) < 0.1f && !selector.Camera.enabled);
		Terrain terrain = GameObject.Find("Terrain").GetComponentInChildren<Terrain>();
		TerrainManager.ShowTrees(false);
		TerrainManager.SetQuality(0.5f);
		TerrainManager.SetActive(false);
		// The terrain must report trees hidden and inactive, and quality 0.5 must give a basemap
		// distance of 500.
		Assert.False(TerrainManager.TreesVisible() || TerrainManager.IsActive() || terrain.basemapDistance != 500);
		dev.SetSpecularity(0.7f);
		Assert.True(Ocean.Singleton.specularity == 0.7f && devImage.texture == Ocean.Singleton.GetReflectionTexture());
		Assert.True(TestGame.Logged("[Version] Version 1.0"));

		Assert.True(TestGame.Logged("OnClientConnect: localServer 0") && remote.transform.parent.name == "ThrottleRenderer");
		BProp.Use("BoatRuder").asFloat = 0.25f;
		// The rudder value set through BProp must show up in the log.
		Assert.Contains("0.25", TestGame.Log);
	}
}
