/*
 * Builds the prefab templates the game fetches through Resources.Load<GameObject>, using
 * MainScene's Obj, UI and Add helpers. Template makes an object named after the path's last
 * segment and registers it with Prefabs.Register. Only then does it let the callback add
 * components and children. Because a registered template is an asset, it and every child parented
 * under it count as inactive in the hierarchy, so the scripts added afterwards are never woken.
 * Register must finish before the game loads any of these paths, because an unregistered path
 * yields a blank object and a warning. LineAction builds the two line-action buttons, which differ
 * only in their usable colour.
 */
using System;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static MainScene;

/// <summary>
/// The prefab templates that the game loads with Resources.Load, as the engine's prefab files hold
/// them: the scene objects, the ropes, the fender and the line panels' buttons.
/// </summary>
public static class HostPrefabs
{
	static GameObject Template(string path, Action<GameObject> build)
	{
		// "Bollard" has no slash, so LastIndexOf gives -1 and the whole path becomes the name;
		// "DynamicPrefabs/RopeSegment" gives "RopeSegment".
		var g = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		// Registering before build matters: once the object is an asset, AddComponent no longer
		// wakes its scripts, even outside Loop.BeginLoad and EndLoad.
		Prefabs.Register(path, g);
		build(g);
		return g;
	}

	public static void Register()
	{
		Template("Bollard", g =>
		{
			Add<Rigidbody>(g, r => { r.isKinematic = true; r.useGravity = false; r.mass = 100; });
			Add<BoxCollider>(g, c => c.size = new Vector3(0.5f, 0.6f, 0.5f));
			Add<BollardTouch>(g, b => { b.UseAsMountPoint = true; b.AnchorPoint = new Vector3(0, 0.2f, 0); });
		});
		Template("Buoy", g =>
		{
			var anchor = Obj("Anchor", g.transform);
			// The anchor child hangs 5 below the buoy's origin and is handed to BojeFloat as
			// AnchorGob below.
			anchor.transform.localPosition = new Vector3(0, -5, 0);
			Add<Rigidbody>(g, r => { r.mass = 5; r.drag = 1; r.angularDrag = 2; });
			Add<SphereCollider>(g, c => c.radius = 0.5f);
			Add<ConstantForce>(g);
			Add<BojeFloat>(g, b => { b.UseAsMountPoint = true; b.FloatHeight = 0.5f; b.MaxDistanceToCamera = 200; b.AnchorGob = anchor; b.AnchorPoint = new Vector3(0, 0.5f, 0); b.RandomDrift = 0.5f; b.FloatForce = 200; b.WindPressure = 0.1f; });
		});
		Template("Dock", g =>
		{
			// A floating pontoon: it rises and falls with the water but is moored in place.
			Add<Rigidbody>(g, r => { r.mass = 5000; r.drag = 2; r.angularDrag = 2; r.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationY; });
			Add<BoxCollider>(g, c => c.size = new Vector3(3, 1, 30));
			Add<DockFloat>(g, d =>
			{
				d.FloatForce = 7300; d.RandomRange = 1; d.FrameSkip = 4; d.FloatHeight = 1.3f; d.MaxDistanceToCamera = 50; d.UseAsMountPoint = true;
				// The four lift points are the bottom corners of the 3 by 1 by 30 collider: x
				// ±1.5, y -0.5 and z ±15 are half of its sizes.
				d.LiftPoints = new[] { new Vector3(-1.5f, -0.5f, -15), new Vector3(1.5f, -0.5f, -15), new Vector3(-1.5f, -0.5f, 15), new Vector3(1.5f, -0.5f, 15) };
			});
		});
		Template("BerthArea", g =>
		{
			var area = Obj("Area", g.transform);
			var renderer = area.AddComponent<MeshRenderer>();
			area.AddComponent<BoxCollider>().isTrigger = true;
			var pointer = Obj("Pointer", g.transform);
			pointer.transform.localPosition = new Vector3(0, 3, 0);
			pointer.AddComponent<MeshRenderer>();
			Add<TriggerArea>(g, t => { t.Pointer = pointer; t.HidePointerDistance = 0; t.Area = renderer; });
			Add<BerthWatch>(g);
		});

		// The segment template is kept so that RopeHandle's SegmentedRopeTowing can reference it,
		// so this template has to be built first.
		var segment = Template("DynamicPrefabs/RopeSegment", g =>
		{
			Add<Rigidbody>(g, r => { r.mass = 1; r.useGravity = false; r.angularDrag = 1; });
			Add<HingeJoint>(g, j => { j.autoConfigureConnectedAnchor = false; j.enableCollision = false; });
			// Direction 1 is the Y axis; with height 0.9 centred at 0.5, the disabled capsule
			// spans y 0.05 to 0.95 of the segment.
			Add<CapsuleCollider>(g, c => { c.enabled = false; c.direction = 1; c.radius = 0.1f; c.height = 0.9f; c.center = new Vector3(0, 0.5f, 0); });
		});
		Template("DynamicPrefabs/RopeHandle", g =>
		{
			// While the line's boat end is thrown to the boat, its chain pushes the handle, whose drag slows the throw.
			Add<Rigidbody>(g, r => { r.mass = 20; r.drag = 3; r.angularDrag = 1; r.useGravity = false; });
			Add<LineRenderer>(g);
			Add<SegmentedRopeTowing>(g, s => s.SegmentObject = segment);
		});
		Template("DynamicPrefabs/RopeHandleFixed", g =>
		{
			Add<Rigidbody>(g, r => { r.mass = 1; r.drag = 1; r.angularDrag = 1; r.useGravity = false; });
			Add<HingeJoint>(g, j => j.enableCollision = false);
			Add<LineRenderer>(g, l => l.positionCount = 2);
			Add<FixedRopeTowing>(g, f => { f.ColliderSize = 0.5f; f.ColliderOffset = 4; });
		});
		Template("DynamicPrefabs/Fender", g =>
		{
			var line = Obj("Line", g.transform);
			var body = Obj("Body", g.transform);
			var handle = Obj("Handle", g.transform);
			// The handle's body is kept as the line's joint target, so the chain runs Handle, then
			// Line hinged to it 0.5 above the line's origin, then Body hinged to Line.
			var handleBody = Add<Rigidbody>(handle, r => { r.isKinematic = true; r.useGravity = false; });
			var lineBody = Add<Rigidbody>(line, r => r.mass = 0.1f);
			Add<HingeJoint>(line, j => { j.connectedBody = handleBody; j.autoConfigureConnectedAnchor = false; j.anchor = new Vector3(0, 0.5f, 0); j.connectedAnchor = Vector3.zero; j.enableCollision = false; });
			Add<LineRenderer>(line, l => l.positionCount = 2);
			body.transform.localScale = new Vector3(1, 0.3f, 1);
			Add<CapsuleCollider>(body, c => { c.direction = 1; c.radius = 1; c.height = 2; });
			Add<Rigidbody>(body, r => r.mass = 1);
			Add<HingeJoint>(body, j => { j.connectedBody = lineBody; j.massScale = 1; j.connectedMassScale = 1; });
			Add<FenderCollision>(body);
			Add<Fender>(g);
		});

		Template("DynamicPrefabs/UILineArrow", g =>
		{
			g.AddComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
			var image = g.AddComponent<Image>();
			g.AddComponent<Button>();
			Add<UiLineArrow>(g, a => { a.Target = image; a.NormalColor = new Color(1, 1, 1, 0.6f); a.SelectedColor = new Color(0.2f, 1, 0.3f, 1); });
		});
		LineAction("DynamicPrefabs/UILineAction", Color.white);
		LineAction("DynamicPrefabs/UILineAction2", Color.red);
		Template("DynamicPrefabs/UIFenderDrag", g =>
		{
			g.AddComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
			g.AddComponent<Image>();
		});
	}

	static void LineAction(string path, Color usable)
	{
		Template(path, g =>
		{
			g.AddComponent<RectTransform>().sizeDelta = new Vector2(120, 60);
			var image = g.AddComponent<Image>();
			var button = g.AddComponent<Button>();
			Add<UILineAction>(g, a =>
			{
				a.Button = button;
				a.Background = image;
				// Arrow, Index and Distance are RectTransform children of the button, so they move
				// with it.
				a.Arrow = UI("Arrow", g.transform).transform;
				a.IndexLabel = UI("Index", g.transform).AddComponent<Text>();
				a.DistanceLabel = UI("Distance", g.transform).AddComponent<Text>();
				a.UsableColor = usable;
				a.UnusableColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
				a.BlinkFrequency = 2;
			});
		});
	}
}
