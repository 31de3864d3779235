/*
 * Builds the main scene in code. Obj, UI and Box create objects that are parented without moving,
 * and Add puts on a component and runs its init callback at once. Build assembles, in turn, the
 * world locations, the player boat, the drone and camera, the canvas panels, the app services, the
 * audio and the world helpers. AddComponent wakes the scripts of an active object unless Loop is
 * loading, so the fields set in these callbacks are in place before Awake only when Build runs
 * between Loop.BeginLoad and EndLoad. Build's order carries lookups: the mixer is loaded before
 * audio and settings read it, and later steps find, by name, objects that earlier steps made.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The main scene as the engine's scene file would build it: the objects the scripts look up by
/// name, with their components and inspector fields.
/// </summary>
public static class MainScene
{
	/// <summary>
	/// SetParent with worldPositionStays false keeps the local pose, so a localPosition set
	/// afterwards is relative to the parent; passing active false switches the object off right
	/// after it is made.
	/// </summary>
	public static GameObject Obj(string name, Transform parent = null, bool active = true)
	{
		var g = new GameObject(name);
		if (parent != null) g.transform.SetParent(parent, false);
		g.SetActive(active);
		return g;
	}

	/// <summary>
	/// AddComponent&lt;RectTransform&gt; swaps the fresh Transform for a RectTransform in place,
	/// keeping its place under the parent and its local pose; a Transform reference taken before
	/// this call would point at the replaced, dead transform.
	/// </summary>
	public static GameObject UI(string name, Transform parent, bool active = true)
	{
		var g = Obj(name, parent, active);
		g.AddComponent<RectTransform>();
		return g;
	}

	/// A UI object with its text, as the message boxes and panels have.
	public static GameObject Box(string name, Transform parent, bool active = true)
	{
		var g = UI(name, parent, active);
		g.AddComponent<TextMeshProUGUI>();
		return g;
	}

	/// <summary>
	/// The callback runs after AddComponent, so on an active object outside loading, Awake and
	/// OnEnable have already run by the time it sets the fields; a null init just adds the
	/// component.
	/// </summary>
	public static T Add<T>(GameObject g, Action<T> init = null) where T : Component
	{
		var c = g.AddComponent<T>();
		init?.Invoke(c);
		return c;
	}

	public static void Build()
	{
		// Mixer is a static field read by BuildSettings and BuildAudio, so it has to be loaded
		// before either of them runs.
		Mixer = Resources.Load<AudioMixer>("Audio/Mixer");
		Obj("GameScene").AddComponent<GameScene>();
		var locations = Obj("GameLocations");
		// Marina sits at the origin and Bay at (500, 0, 300), turned 90 degrees about Y; both
		// children exist before GameLocations is added to their parent.
		Obj("Marina", locations.transform).transform.position = new Vector3(0, 0, 0);
		var bay = Obj("Bay", locations.transform).transform;
		bay.position = new Vector3(500, 0, 300);
		bay.eulerAngles = new Vector3(0, 90, 0);
		locations.AddComponent<GameLocations>();

		var ocean = Obj("Ocean");
		ocean.AddComponent<Ocean>();

		GameObject player = BuildPlayer();
		// The drone is built after the player because its DroneControl is given the player as
		// FollowThisObject.
		var drone = Obj("Drone");
		Add<DroneControl>(drone, d => { d.FollowThisObject = player; d.Height = 3; d.Behind = 6; d.Drag = 2; d.PushForce = 4; d.MaxSpeed = 20; d.MinimumHeight = 2; });

		GameObject ui = Obj("Canvas");
		ui.AddComponent<RectTransform>();
		// The main camera is made a child of the drone, so it moves with it, and its WhiteOut
		// image goes under the canvas.
		BuildCamera(player, drone, ui.transform);
		GameObject panels = BuildPanels(ui.transform, player);

		var app = Obj("App");
		Add<NetRequest>(app);
		Add<Purchaser>(app);
		Add<FeatureManager>(app);
		Add<AppAnalytics>(app);
		Add<Hooks>(app);
		Add<PresentationMode>(app);
		// Transform.Find also reaches inactive children, so it finds the inactive
		// Panel_Settings/SettingsCommon. That path exists only after BuildPanels, and if it were
		// missing, .gameObject would throw on null.
		Add<SystemSpeedManager>(app, s => { s.FPS = 25; s.SampleTime = 5; s.SettingsPanel = panels.transform.Find("Panel_Settings/SettingsCommon").gameObject; });
		Add<MultiTouchControl>(app);
		Add<LineManager>(Obj("LineManager"), l => l.InWorldLineSpawn = true);
		var weather = Obj("Weather");
		var effects = Add<WeatherEffects>(weather);
		var mist = Obj("WindMist", weather.transform);
		mist.AddComponent<ParticleSystem>();
		mist.AddComponent<WindMist>();
		Add<WeatherControl>(weather, w => w.Effects = effects);
		var terrain = Obj("Terrain");
		Obj("TerrainData", terrain.transform).AddComponent<Terrain>();
		terrain.AddComponent<TerrainManager>();
		// BuildAudio needs Mixer. BuildWorldHelpers looks up GameScene and Canvas with
		// GameObject.Find, which sees only active objects, so both must already exist and be
		// active, as they are here.
		BuildAudio(player);
		BuildWorldHelpers(player);

		Add<AppControl>(Obj("AppControl"), a =>
		{
			// PanelResult sits under the panel root and OverallPanel straight under the canvas;
			// BuildPanels created both inactive.
			a.PanelResult = panels.transform.Find("PanelResult").GetComponent<UIPanel_Result>();
			a.OverallPanel = ui.transform.Find("OverallPanel").GetComponent<OverallPanel>();
			a.StandardPanels = panels;
			// VRPanels and VersionCheck are made here, inactive, as direct children of the canvas.
			a.VRPanels = UI("VRPanels", ui.transform, false);
			a.VersionCheck = Box("VersionCheck", ui.transform, false);
			a.NauticalChartTexture = new RenderTexture(256, 256, 0);
		});
	}

	static GameObject BuildPlayer()
	{
		var player = Obj("Player");
		var body = Add<Rigidbody>(player, r => { r.mass = 3000; r.drag = 0.1f; r.angularDrag = 1f; });
		// The 3 by 1.5 by 9 box, centred 0.25 up, spans x ±1.5, y -0.5 to 1.0 and z ±4.5 in the
		// boat's space; the hull points below lie on its bottom and the fender points on its
		// sides.
		Add<BoxCollider>(player, c => { c.size = new Vector3(3, 1.5f, 9); c.center = new Vector3(0, 0.25f, 0); });
		var config = new BoatParam();
		// The propellers sit under the transom, so that the stern running into something hits them.
		config.Engines.Add(new Engine { ThrottleModelName = "Throttle0", Position = new Vector3(-0.6f, -0.5f, -4.3f), Power = 3000 });
		config.Engines.Add(new Engine { ThrottleModelName = "Throttle1", Position = new Vector3(0.6f, -0.5f, -4.3f), Power = 3000 });
		// The throttle, wheel and compass names given here equal the names of the objects made
		// under Helm below.
		config.Helms.Add(new Helm { WheelModelName = "Wheel" });
		config.Compassi.Add(new Compass { ModelName = "CompassCard" });
		config.HullPoints = new[] {
			new Vector3(-1.2f, -0.5f, 3.5f), new Vector3(1.2f, -0.5f, 3.5f),
			new Vector3(-1.4f, -0.5f, 0), new Vector3(1.4f, -0.5f, 0),
			new Vector3(-1.2f, -0.5f, -3.5f), new Vector3(1.2f, -0.5f, -3.5f) };
		config.RudderPosition = new Vector3(0, -0.6f, -4);
		config.ThrusterPositions = new[] { new Vector3(0, -0.5f, 4), new Vector3(0, -0.5f, -4) };
		config.EyePosition = new Vector3(0, 2, -2);
		// The cleats sit on deck just outside the hull's box, so a line can be hauled in to them. Line directions: 0 leads
		// straight out to the side, 60 forward, 300 aft.
		config.MountPoints.Add(new MountPoint { Id = "BowPort", ModelName = "BowPort", Position = new Vector3(-1.6f, 1.1f, 3.8f), Directions = new float[] { 300, 0 } });
		config.MountPoints.Add(new MountPoint { Id = "BowStarboard", ModelName = "BowStarboard", Position = new Vector3(1.6f, 1.1f, 3.8f), Directions = new float[] { 0, 60 } });
		config.MountPoints.Add(new MountPoint { Id = "SternPort", ModelName = "SternPort", Position = new Vector3(-1.6f, 1.1f, -3.8f), Directions = new float[] { 0, 300 } });
		config.MountPoints.Add(new MountPoint { Id = "SternStarboard", ModelName = "SternStarboard", Position = new Vector3(1.6f, 1.1f, -3.8f), Directions = new float[] { 0, 300 } });
		// Fenders F0 to F3 go round the hull: port forward (x -1.5, z 2), port aft, starboard aft,
		// then starboard forward, with port on the negative x side, as the cleat ids show.
		config.FenderPoints.Add(new FenderPoint { Id = "F0", Position = new Vector3(-1.5f, 0.8f, 2), Radius = 0.3f });
		config.FenderPoints.Add(new FenderPoint { Id = "F1", Position = new Vector3(-1.5f, 0.8f, -2), Radius = 0.3f });
		config.FenderPoints.Add(new FenderPoint { Id = "F2", Position = new Vector3(1.5f, 0.8f, -2), Radius = 0.3f });
		config.FenderPoints.Add(new FenderPoint { Id = "F3", Position = new Vector3(1.5f, 0.8f, 2), Radius = 0.3f });
		Add<BoatFloat>(player, b => { b.BoatConfig = config; b.Verklicker = Obj("Verklicker", player.transform); b.PropellerRadius = 1; });
		Add<Player>(player);
		// The helm, ahead of and below the helmsman's eyes so that it is in view: throttle levers (right of the wheel),
		// the wheel, the compass card and the instruments.
		var helm = Obj("Helm", player.transform);
		helm.transform.localPosition = new Vector3(0, 1.5f, -0.5f);
		// The models' sizes: the scripts give them their touch colliders.
		Model("Throttle0", helm.transform, new Vector3(0.4f, 0, 0), new Vector3(0.04f, 0.1f, 0.04f));
		Model("Throttle1", helm.transform, new Vector3(0.8f, 0, 0), new Vector3(0.04f, 0.1f, 0.04f));
		Model("Wheel", helm.transform, new Vector3(-0.3f, 0, 0.5f), new Vector3(0.6f, 0.6f, 0.05f));
		Obj("CompassCard", helm.transform);
		Obj("InstrumentSpeedText", helm.transform).AddComponent<TextMesh>();
		Obj("pointer_rpm", helm.transform);
		Obj("pointer_temp", helm.transform);
		Obj("pointer_wind", helm.transform);
		Obj("text_wind", helm.transform).AddComponent<TextMesh>();
		Add<BoatControlEngine>(player);
		Add<BoatControlWheel>(player);
		Add<BoatControlCompass>(player);
		// InstrumentCamera is a child camera under Helm that renders into its own 256 by 256
		// texture from TextureCamera.
		Add<InstrumentController>(helm, i => i.InstrumentCamera = TextureCamera("InstrumentCamera", helm.transform));
		// The wind streamer at the masthead: a chain of jointed points hanging from it.
		var point = new GameObject("SpionPoint");
		// The point is registered as the asset for "Effects/SpionPoint" before its Rigidbody and
		// joint are added, so it leaves the scene and WindSpion receives the template, not a live
		// object.
		UnityEngine.StandIn.Prefabs.Register("Effects/SpionPoint", point);
		Add<Rigidbody>(point, r => { r.mass = 0.05f; r.drag = 1; });
		point.AddComponent<HingeJoint>();
		var spion = Obj("WindSpion", player.transform);
		spion.transform.localPosition = new Vector3(0, 3.5f, -1);
		Add<Rigidbody>(spion, r => { r.isKinematic = true; r.useGravity = false; });
		spion.AddComponent<LineRenderer>();
		Add<WindSpion>(spion, w => { w.SpionPoint = point; w.Color = Color.red; w.NumberOfPoints = 3; });
		return player;
	}

	static void Model(string name, Transform parent, Vector3 position, Vector3 size)
	{
		Transform t = Obj(name, parent).transform;
		t.localPosition = position;
		t.localScale = size;
	}

	/// <summary>
	/// The camera draws into a new 256 by 256 render texture with no depth buffer (depth 0);
	/// callers read it back through targetTexture, as the plotter does.
	/// </summary>
	public static Camera TextureCamera(string name, Transform parent)
	{
		var cam = Obj(name, parent).AddComponent<Camera>();
		cam.targetTexture = new RenderTexture(256, 256, 0);
		return cam;
	}

	static void BuildCamera(GameObject player, GameObject drone, Transform ui)
	{
		var cam = Obj("Main Camera", drone.transform);
		// The MainCamera tag is what Camera.main looks for.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<ScreenOverlay>();
		Add<CameraControl>(cam, c =>
		{
			c.lookAt = player;
			c.drone = drone;
			c.WhiteOut = UI("WhiteOut", ui);
		});
	}

	static GameObject BuildPanels(Transform ui, GameObject player)
	{
		Add<OverallPanel>(Box("OverallPanel", ui, false));
		// The message layer starts inactive, and its five boxes and the help pointer holder are
		// its children, so they stay hidden until UIMessages is switched on.
		var messages = UI("UIMessages", ui, false);
		var msg = messages.AddComponent<UIMessage>();
		msg.UICentered = MessageBox("UICentered", messages.transform);
		msg.UITop = MessageBox("UITop", messages.transform);
		msg.UIHelpBubbleCentered = MessageBox("UIHelpBubbleCentered", messages.transform);
		msg.UIHelpBubbleRight = MessageBox("UIHelpBubbleRight", messages.transform);
		msg.UIHelpBubbleLeft = MessageBox("UIHelpBubbleLeft", messages.transform);
		var pointerHolder = UI("HelpPointerHolder", messages.transform, false);
		msg.HelpPointer = UI("HelpPointer", pointerHolder.transform);
		UI("Inner", msg.HelpPointer.transform);
		UI("RopeControl", ui, false).AddComponent<RopeControl>();
		var closeUp = UI("CloseUpImage", ui, false);
		Add<CloseUpController>(closeUp, c =>
		{
			Obj("CloseUpCamera", closeUp.transform).AddComponent<Camera>();
			c.ViewerImageObject = UI("Viewer", closeUp.transform);
			c.ViewerImageObject.AddComponent<RawImage>();
			c.myLabel = UI("Label", closeUp.transform).AddComponent<TextMeshProUGUI>();
		});
		var su = UI("Superuser", ui);
		// The execute button's listener calls this Superuser's Execute, bound as the component is
		// added.
		Add<Superuser>(su, s => { s.tmpi = UI("Input", su.transform).AddComponent<TMP_InputField>(); s.tmsg = UI("Messages", su.transform).AddComponent<TMP_Dropdown>(); Button("UIButtonExecute", su.transform).onClick.AddListener(s.Execute); });
		Add<UINetwork>(Box("UINetwork", ui));
		// Add returns the VersionInformation component, whose gameObject then gets the text on the
		// same Version object.
		Add<VersionInformation>(UI("Version", ui)).gameObject.AddComponent<TextMeshProUGUI>();

		var panels = UI("StandardPanels", ui, false);
		var result = Box("PanelResult", panels.transform, false);
		// GotoIfSubscribed is a separate inactive box under the canvas, not inside the result
		// panel.
		Add<UIPanel_Result>(result, r => { r.GotoIfSubscribed = Box("ResultSubscribed", ui, false); });
		Label(Button("UIButtonResultOk", result.transform).transform, "ui.button.ok");
		var health = UI("UIHealthbar", panels.transform);
		Add<UIHealthbar>(health, h => h.Bar = UI("Bar", health.transform).transform);
		// The health bar is wired into the Player component that BuildPlayer added, which is why
		// the player is passed in.
		player.GetComponent<Player>().Healthbar = health.GetComponent<UIHealthbar>();
		// BuildSettings must run before the next line; otherwise that line's Transform.Find would
		// return null and .gameObject would throw.
		BuildSettings(panels.transform);
		// Without a subscription the result leads to the store, on the about page.
		result.GetComponent<UIPanel_Result>().GotoIfUnsubscribed = panels.transform.Find("Panel_Settings/SettingsAbout").gameObject;
		var overlay = UI("Panel_LineOverlay", panels.transform);
		Add<UIPanel_LineOverlay>(overlay, o => { o.xOffsetLeft = 60; o.xOffsetright = 1220; o.yOffset = 200; });
		var line = BoatTop("Panel_Line", panels.transform);
		Add<UIPanel_Line>(line, l => l.LinePanelOverlay = overlay.GetComponent<UIPanel_LineOverlay>());
		// The fender panel: the boat's top view at the middle of the screen, 100 px a metre, opened by its button.
		var fender = BoatTop("Panel_Fender", panels.transform);
		// (640, 360) is half of the default 1280 by 720 screen.
		fender.transform.localPosition = new Vector3(640, 360, 0);
		Add<UIPanel_Fender>(fender, f => { f.scale = 100; f.xyRatio = 1; f.yOffset = 0; f.size = 2; });
		PanelButton("UIButtonFender", panels.transform, fender);
		var thruster = UI("UIThruster", panels.transform);
		Add<UIThruster>(thruster, t =>
		{
			t.ButtonPort = UI("Port", thruster.transform).AddComponent<RawImage>();
			t.ButtonStarboard = UI("Starboard", thruster.transform).AddComponent<RawImage>();
			t.ButtonPort.GetComponent<RectTransform>().anchoredPosition = new Vector2(-75, 0);
			t.ButtonStarboard.GetComponent<RectTransform>().anchoredPosition = new Vector2(75, 0);
		});
		// Screen-space canvas: positions are pixels from the bottom left.
		thruster.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 100);
		// With a centred pivot, the 300 by 100 box spans x 490 to 790 and y 10 to 110, centred
		// horizontally on the 1280 px screen.
		thruster.GetComponent<RectTransform>().anchoredPosition = new Vector2(640, 60);
		PanelButton("UIButtonLines", panels.transform, line);
		var wheel = UI("UIWheel", panels.transform);
		Add<UIWheel>(wheel, w => { w.Player = player; w.DragSpeed = 1; });
		wheel.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
		// The 200 by 200 wheel spans x 1050 to 1250 and y 30 to 230, inside the lower right of the
		// 1280 by 720 screen.
		wheel.GetComponent<RectTransform>().anchoredPosition = new Vector2(1150, 130);
		return panels;
	}

	/// A panel showing the boat from above, with its snapshot texture.
	static GameObject BoatTop(string name, Transform parent)
	{
		// The panel starts inactive, and its BoatImage child gets a 512 by 512 render texture of
		// its own.
		var panel = UI(name, parent, false);
		UI("BoatImage", panel.transform).AddComponent<RawImage>().texture = new RenderTexture(512, 512, 0);
		return panel;
	}

	static GameObject MessageBox(string name, Transform parent)
	{
		var box = Box(name, parent);
		// Every message box gets an OK button that calls UIMessage.DismissCurrent, plus a
		// Modal.Block child.
		Button("ButtonOK", box.transform).onClick.AddListener(UIMessage.DismissCurrent);
		UI("Modal.Block", box.transform);
		return box;
	}

	public static Button Button(string name, Transform parent)
	{
		var g = UI(name, parent);
		g.AddComponent<Image>();
		return g.AddComponent<Button>();
	}

	/// A button that opens a panel.
	static void PanelButton(string name, Transform parent, GameObject panel)
	{
		Button(name, parent).gameObject.AddComponent<UIButtonActivate>().TargetObject = panel;
	}

	/// A label whose text is the key of its localised text.
	static void Label(Transform parent, string key)
	{
		var label = UI("Label", parent);
		label.AddComponent<TextMeshProUGUI>().text = key;
		label.AddComponent<LocalizeMe>();
	}

	static Slider Slider(string name, Transform parent)
	{
		return UI(name, parent).AddComponent<Slider>();
	}

	static Toggle Toggle(string name, Transform parent)
	{
		return UI(name, parent).AddComponent<Toggle>();
	}

	/// <summary>
	/// The settings panel and its three pages all start inactive, so nothing in them shows until a
	/// button switches them on.
	/// </summary>
	static void BuildSettings(Transform panels)
	{
		var settings = UI("Panel_Settings", panels, false);
		var about = UI("SettingsAbout", settings.transform, false);
		Button("UIButtonHelp", about.transform);
		Button("UIFeedback", about.transform);
		UI("UIFeedbackForm", about.transform, false);
		Button("UIClearCache", about.transform).onClick.AddListener(AppControl.ClearCache);
		// The store, as its page wires it: a buy button per product, restore, and the voucher field.
		foreach (string product in new[] { "subscription.1yr", "subscription.superpack.1yr", "propwalk", "weather", "thrusters" })
			Button("UIBuy-" + product, about.transform).onClick.AddListener(() => FeatureManager.instance.PurchaseProduct(product));
		Button("UIRestore", about.transform).onClick.AddListener(() => Purchaser.instance.RestorePurchases());
		// onEndEdit hands the typed text to CheckVouchers when editing ends.
		UI("UIVoucher", about.transform).AddComponent<TMP_InputField>().onEndEdit.AddListener(code => FeatureManager.instance.CheckVouchers(code));
		var boat = UI("SettingsBoat", settings.transform, false);
		Slider("UIPropWalkSlider", boat.transform);
		Slider("UIKeelLengthSlider", boat.transform);
		Toggle("UIFenders", boat.transform);
		var common = UI("SettingsCommon", settings.transform, false);
		Slider("UIGyroscopeSpeed", common.transform);
		Toggle("UIGyroscope", common.transform);
		Toggle("UIReverseRuder", common.transform);
		Toggle("UIUseDemolition", common.transform);
		Toggle("UIStaticMode", common.transform);
		Toggle("UIVRMode", common.transform);
		// The volume sliders set mixer levels in dB.
		Slider("UIVolumeWind", common.transform).minValue = -40;
		Slider("UIVolumeEngine", common.transform).minValue = -40;
		Add<UIPanel_SettingsAbout>(about);
		Add<UIPanel_SettingsBoat>(boat, b => b.GobLocked = UI("Locked", boat.transform, false));
		Add<UIPanel_SettingsCommon>(common, c => c.Mixer = Mixer);
		// The open button goes under the panel root rather than under the inactive settings panel,
		// so it stays visible while settings is off; the close button lives inside the panel.
		Add<UIPanel_Settings>(settings, s => { s.FirstPanel = common; s.OpenButton = Button("UIButtonSettings", panels).gameObject; s.CloseButton = Button("UIButtonClose", settings.transform); });
		// Finds the close button made on the previous line, and Label adds its text under it.
		Label(settings.transform.Find("UIButtonClose"), "ui.button.close");
		// As the scene file wires them: the open and close buttons switch the settings, a tab button opens each page.
		settings.GetComponent<UIPanel_Settings>().OpenButton.GetComponent<Button>().onClick.AddListener(() => settings.SetActive(true));
		settings.GetComponent<UIPanel_Settings>().CloseButton.onClick.AddListener(() => settings.SetActive(false));
		PanelButton("UIButtonSettingsCommon", settings.transform, common);
		PanelButton("UIButtonSettingsBoat", settings.transform, boat);
		PanelButton("UIButtonSettingsAbout", settings.transform, about);
	}

	/// <summary>
	/// Set by Build before BuildAudio and BuildSettings read it; being static, it is replaced by a
	/// second Build.
	/// </summary>
	static AudioMixer Mixer;

	/// The scripts that draw into the world: markers, highlight, chart, snapshots, crash effects.
	static void BuildWorldHelpers(GameObject player)
	{
		var sphere = new GameObject("Sphere");
		var cube = new GameObject("Cube");
		// The markers carry the label that AnnotationClamp.SetLabel writes.
		Obj("Label", sphere.transform).AddComponent<TextMeshPro>();
		Obj("Label", cube.transform).AddComponent<TextMeshPro>();
		// Registered after their Label children exist; Annotation below is handed the templates
		// themselves, not copies.
		UnityEngine.StandIn.Prefabs.Register("Markers/Sphere", sphere);
		UnityEngine.StandIn.Prefabs.Register("Markers/Cube", cube);
		Add<Annotation>(Obj("Annotation"), a => a.WorldObjects = new[] { sphere, cube });
		Obj("Hilite").AddComponent<Hilite>();
		var chart = Obj("NauticalChart");
		Add<NauticalChart>(chart, n =>
		{
			// GameScene was made at the start of Build and is active, so GameObject.Find sees it.
			n.GameSceneRoot = GameObject.Find("GameScene");
			n.MyCamera = TextureCamera("ChartCamera", chart.transform);
			n.MyCamera.orthographic = true;
			n.OceanPlane = Obj("OceanPlane", chart.transform);
			n.BoatShape = Obj("BoatShape", chart.transform);
		});
		// The plotter on the dashboard shows the chart: its button cycles the layouts, its slider zooms.
		var plotter = UI("Plotter", GameObject.Find("Canvas").transform.Find("StandardPanels"));
		// The plotter displays the texture that TextureCamera made for the chart camera.
		plotter.AddComponent<RawImage>().texture = chart.GetComponent<NauticalChart>().MyCamera.targetTexture;
		var zoom = UI("ZoomSlider", plotter.transform).AddComponent<Slider>();
		zoom.value = 0.5f;
		// There are two layouts: a 200 by 200 view at (-520, 240) and a 600 by 600 one at the
		// centre, both unscaled.
		var p = Add<Plotter>(plotter, p => { p.ZoomSlider = zoom.gameObject; p.settings = new[] {
			new PlotterSettings { position = new Vector3(-520, 240, 0), scale = Vector3.one, size = new Vector2(200, 200) },
			new PlotterSettings { position = Vector3.zero, scale = Vector3.one, size = new Vector2(600, 600) } }; });
		plotter.AddComponent<Button>().onClick.AddListener(p.OnClick);
		zoom.onValueChanged.AddListener(p.OnZoomChange);
		var snapshot = Obj("TopDownSnapshot");
		Add<TopDownSnapshot>(snapshot, t => { t.MyCamera = TextureCamera("SnapshotCamera", snapshot.transform); t.MyLight = Obj("SnapshotLight", snapshot.transform).AddComponent<Light>(); });
		Add<SnapShotValues>(Obj("Hull", player.transform), v => v.Offset = new Vector3(0, 0, 10));
		var crash = new GameObject("CrashEffect");
		UnityEngine.StandIn.Prefabs.Register("Effects/Crash", crash);
		// The crash template is registered as "Effects/Crash" and is also handed to
		// CrashVisualiser directly.
		Add<CrashVisualiser>(Obj("CrashVisualiser"), c => c.Prefabs = new[] { crash });
		var emoji = Obj("Emoji");
		Obj("EmojiCamera", emoji.transform).AddComponent<Camera>();
		Add<EmojiController>(emoji, e => { e.EmojiMaterial = Resources.Load<Material>("Materials/Emoji"); e.ThumbUp = Obj("ThumbUp", emoji.transform); });
	}

	static void BuildAudio(GameObject player)
	{
		var audio = Obj("AudioManager");
		// Group takes the first mixer group that matches the name; if nothing matches, the [0]
		// index throws.
		AudioMixerGroup Group(string name) => Mixer.FindMatchingGroups(name)[0];
		Add<AudioManager>(audio, a =>
		{
			a.Player = player;
			a.AMaster = Group("Master");
			a.AGroupEngine = Group("Engine");
			a.AGroupSfx = Group("Sfx");
			a.AGroupFender = Group("Fender");
			a.AGroupCrash = Group("Crash");
			a.AGroupScratch = Group("Scratch");
			a.AGroupAtmo = Group("Atmo");
			a.EngineFilterParameter = "EngineFilter";
			a.Samples = new[] { "Audio/motor", "Audio/clack", "Audio/fail", "Audio/fender", "Audio/crash", "Audio/crash2", "Audio/scratch", "Audio/wind", "Audio/thruster" };
			// Blank clips of the samples' lengths in seconds.
			float[] seconds = { 8, 1, 1, 2, 2, 2, 2, 20, 4 };
			// Samples and seconds pair by index, so the two arrays must stay in the same order,
			// and Samples must be at least as long as seconds.
			for (int i = 0; i < seconds.Length; i++)
				UnityEngine.StandIn.Prefabs.Asset(a.Samples[i], AudioClip.Create(a.Samples[i].Substring(6), (int)(seconds[i] * 44100), 1, 44100, false));
			a.WindOriginObject = player;
		});
	}
}
