/*
 * Steers a drone rigidbody toward a hover point kept relative to a followed object: Height and
 * Behind are scaled by factors, and the point is swung around the object by a yaw angle. The
 * current hover location is the last entry of a static list, and the static setters change it;
 * Start creates that list, so it must run first. When a scene finishes loading, a fly-by coroutine
 * steps the hover location around a circle while forcing Static presentation mode, and StopFlyBy
 * restores the earlier mode. Update applies force only on every fourth frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// height and behind multiply DroneControl.Height and Behind; rotation is a yaw in degrees around
/// the followed object.
/// </summary>
public class HoverLocation {
	public float height;
	public float behind;
	public float rotation;
}

public class DroneControl : MonoBehaviour {
	public float Height=10;
	public float Behind=20;
	public float Drag=0.3f;
	public GameObject FollowThisObject;
	 public Vector3 StartPosition;
	public float PushForce=50;
	Vector3 offset;
	private static DroneControl _instance;
	new Rigidbody rigidbody;
	private static List<HoverLocation> _location;
	private static float _speedTimeout;


	public float MaxSpeed=30f;
	public float MinimumHeight=5f;

	public static void SetCurrentHeight (float height)
	{
		// Changes the same object Update reads, so it applies on the next steering frame: a factor
		// of 5 with Height 10 means 50 units up.
		_location [_location.Count - 1].height = height;
	}

	public static void SetLocation (float height,float behind)
	{
		SetLocation (height, behind, 0);
	}
	/// <summary>
	/// A height or behind of zero or less, and a rotation within ±1 degree, leave the current value
	/// as it was, so a rotation of 0 cannot reset the angle here.
	/// </summary>
	public static void SetLocation (float height, float behind,float rotation)
	{
		HoverLocation hl = _location [_location.Count - 1];
		if (height > 0)
			hl.height = height;
		if (behind > 0)
			hl.behind = behind;
		if (Mathf.Abs(rotation) > 1)
		{
			hl.rotation=rotation;
		}
		_instance.SetHoverLocation (hl);
	}
	public static HoverLocation GetLocation ()
	{
		HoverLocation hl = _location [_location.Count - 1];
		// Returns a copy, with the rotation passed through AngleCorrection; changing the copy has
		// no effect on the drone.
		return new HoverLocation {
			height = hl.height,
			behind = hl.behind,
			rotation = WorldTool.AngleCorrection(hl.rotation)
		};
	}

	public static void SetSpeed (float factor, float forSeconds)
	{
		// Only a different factor restarts the timer, which puts the factor back to 1 after
		// forSeconds.
		if (factor != _speedfactor) {
		_instance.StopCoroutine ("SpeedTimer");
			_speedfactor = factor;
		_speedTimeout = forSeconds;
		_instance.StartCoroutine ("SpeedTimer");

		}
	}

	private PresentationMode.ViewMode _savPrMode;
	void Start ()
	{

		_instance = this;
		_location = new List<HoverLocation> ();


		// The rigidbody is added here with gravity off and rotation frozen, so only the forces
		// from Update move it.
		rigidbody=gameObject.AddComponent<Rigidbody>();
		rigidbody.useGravity = false;
		rigidbody.drag = Drag;
		rigidbody.angularDrag = 1f;
		rigidbody.freezeRotation = true;
		rigidbody.mass = 10;
		rigidbody.interpolation = RigidbodyInterpolation.Interpolate;


		if(StartPosition.y>0) rigidbody.transform.position=StartPosition;
		hoverLocation = new HoverLocation ();
		hoverLocation.height = hoverLocation.behind = 1;
		hoverLocation.rotation = 0;
		_location.Add (hoverLocation);
		SOLVIRAScene.onNotification += Scene_OnNotification;
		AppControl.onNotification += AppControl_OnNotification;
	}

	private void AppControl_OnNotification (AppControl.AppMessage message)
	{
		switch (message) {
		case AppControl.AppMessage.SimulationResumed:
			_frameCount = 0;
			break;
		case AppControl.AppMessage.SimulationPaused:
			// Pausing holds Update's early return for millions of frames until resume sets the
			// counter back to 0.
			_frameCount = -9999999;
			rigidbody.velocity = Vector3.zero;
			break;
		}
	}

	private void OnDestroy ()
	{
		SOLVIRAScene.onNotification -= Scene_OnNotification;
		AppControl.onNotification -= AppControl_OnNotification;
	}

	private Coroutine _flyby;
	private void StopFlyBy ()
	{
		if (_flyby != null) {
			StopCoroutine (_flyby);
			// A fly-by stopped midway leaves its circling drag and hover location behind.
			rigidbody.drag = Drag;
			SetLocation (2, 1, 0);
			_flyby = null;
		}
		// Restores the mode that FlyBigCircle saved, then clears it so the restore happens only
		// once.
		if (_savPrMode != PresentationMode.ViewMode.None)
			PresentationMode.Instance.SetMode (_savPrMode, true);
		_savPrMode = PresentationMode.ViewMode.None;
	}

	private void Scene_OnNotification (SOLVIRAScene.Message msg, SOLVIRAScene scene, SimpleJSON.JSONNode N)
	{
		// Any scene message stops a running fly-by, but only HasLoaded starts a new one.
		StopFlyBy ();
		if (msg != SOLVIRAScene.Message.HasLoaded)
			return;

		Transform start = Player.GetBoatFloat ().transform;
		rigidbody.velocity = Vector3.zero;

		if(N["Drone"]!=null) {
			// The optional Drone node gives a start offset from the boat and fly-by settings;
			// Steps is kept at least 1 because it divides. Without a FlyBy node the defaults fly
			// 10 steps over 15 s; StartAtPos2 uses 2 steps over 2 s.
			transform.position=N["Drone"]["StartPosition"].AsVector + start.position;
			var FlyBy=N["Drone"]["FlyBy"];
			if(!scene.StartAtPos2) {
				if(FlyBy!=null) {
					_flyby=StartCoroutine(FlyBigCircle(
						FlyBy["StartHeight"].AsFloat,
						FlyBy["HeightDelta"].AsFloat,
						FlyBy["StartDistance"].AsFloat,
						FlyBy["DistanceDelta"].AsFloat,
						Mathf.Max(1, FlyBy["Steps"].AsInt), 
						FlyBy["Duration"].AsFloat,
						FlyBy["Drag"].AsFloat));
				} else {
					_flyby=StartCoroutine(FlyBigCircle(20,-2,30f,-10,10, 15,0.5f));
				}
			} else {
				_flyby=StartCoroutine(FlyBigCircle(20,-2,30f,-10,2, 2,0.5f));
			}
		} else {
			transform.position = start.position + start.forward * 30 + Vector3.up * 30;
			_flyby=StartCoroutine(FlyBigCircle(20,-2,30f,-10,10, 15,0.5f));
		}
	}



	private IEnumerator SpeedTimer ()
	{
		yield return new WaitForSeconds (_speedTimeout);
		_speedfactor = 1;
	}

	static private float _speedfactor = 1;
	private int _frameCount=0;
	private HoverLocation hoverLocation;
	public static IEnumerator FlyBigCircleYield (float startHeight, float heightDelta, float startDistance, float distanceDelta, int steps=8, float duration=8, float drag=0.5f)
	{
		return _instance.FlyBigCircle (startHeight, heightDelta, startDistance, distanceDelta, steps, duration, drag);
	}

	private void SetHoverLocation (HoverLocation hl)
	{
		hoverLocation = hl;
		if (Mathf.Abs (hl.rotation) < 1)
			hl.rotation = 0;
	}
	public IEnumerator FlyBigCircle (float startHeight, float heightDelta, float startDistance, float distanceDelta, int steps=8, float duration=8, float drag=0.5f)
	{
		_savPrMode = PresentationMode.Instance.GetMode ();
		PresentationMode.Instance.SetMode (PresentationMode.ViewMode.Static, true);

		rigidbody.drag=Drag*drag;
		CameraControl.HookOntoDroneAndLookAtPlayer ();
		float h = startHeight;
		float d = startDistance;
		// With the defaults (20, -2, 30, -10, 10 steps, 15 s) the angle goes 0, 36, …, 360, so the
		// loop runs 11 times, 1.5 s apart. The distance factor goes 20, 10, then stays at 1, and
		// the height factor drops by 2 each step down to 1.
		for (float angle=0; angle<=360; ) {
			h += heightDelta;
			d += distanceDelta;
			if(h<1) h=1;
			if(d<1) d=1;
			SetLocation (h, d, angle);
			yield return new WaitForSeconds (duration / steps);
			// Integer division: 7 steps give 51 degrees, and 2 steps give 0, 180, 360.
			angle += 360 / steps;
		}

		SetLocation (2, 1, 0);
		rigidbody.drag=Drag;
		if (AppControl.Instance ().GameState == AppControl.State.Running) {
			Signal.Fire ("drone-atlocation");
		}
		StopFlyBy ();
	}


	private  Vector3 toTarget=new Vector3();
	void Update ()
	{


		// The counter returns early on values 0 to 2 and proceeds at 3, so steering runs every
		// fourth frame.
		if (_frameCount++ < 3)
			return; 
		_frameCount = 0;
		// With Height 10, Behind 20 and factors 2 and 1, the target is 20 up and 20 behind the
		// object, then rotated around it by the yaw.
		Vector3 targetPos =FollowThisObject.transform.position-FollowThisObject.transform.forward*Behind*hoverLocation.behind + new Vector3 (0, Height*hoverLocation.height, 0);
		targetPos = WorldTool.RotatePointAroundPivot (targetPos, FollowThisObject.transform.position, new Vector3 (0, hoverLocation.rotation, 0));

		 toTarget = targetPos - transform.position;
		Vector3 dir = toTarget.normalized;
		float force = 0;
		// The force is the distance capped at MaxSpeed within 80 units and at three times MaxSpeed
		// beyond; under 0.5 units no force is applied. At 10 units away it pushes 50·10·10 = 5000.
		if (toTarget.magnitude > 80f) {
			force = Mathf.Clamp (toTarget.magnitude, 0.1f, MaxSpeed*3f);
		} else if (toTarget.magnitude > 0.5f) {
			force=Mathf.Clamp(toTarget.magnitude,0.1f,MaxSpeed);
		}




		if(force>0)
			rigidbody.AddForce(dir*PushForce*force*rigidbody.mass);
		// Below MinimumHeight, downward speed is cut to 55% on each steering frame.
		if (transform.position.y < MinimumHeight) {
			if (rigidbody.velocity.y < 0) {
				rigidbody.velocity = new Vector3 (rigidbody.velocity.x, rigidbody.velocity.y * 0.55f, rigidbody.velocity.z);
			}
		}
	}
}
