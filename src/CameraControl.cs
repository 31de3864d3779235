/*
 * Positions and turns a camera that is either parented to a drone object and turned toward a
 * target, or parented to the player's boat helm and moved to a walking position on it. The static
 * methods all work through the single instance stored in Start, so Start must run before any of
 * them. Start launches one per-frame loop: the standard loop steers the view by gyroscope or by
 * easing toward a look point, while the VR loop only moves the position. Touch drags from the
 * upper screen area rotate the view or shift the gyro calibration. A once-per-second check raises
 * facing, height and drift messages, and a coroutine fades a screen overlay in and out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public enum CameraMessage {
	None,
	BehindEnd,
	Behind,
	ClampedObjectChanged,
	HeightChanged,
	PositionCHanged
}

public class CameraControl : MonoBehaviour {
	public delegate void CameraNotification (CameraMessage message, CameraControl obj);
	/// <summary>
	/// Raised with ClampedObjectChanged after every hook change, and by StatusCheck for facing,
	/// height and position changes.
	/// </summary>
	public static event CameraNotification onNotification;
	public static bool GyroActive=false;
	public static float GyroSpeed=3;
	private static CameraControl _instance;
	public static CameraControl Instance {
		get {return _instance;}
	}
	/// <summary>
	/// Kept across helm entries; EnterHelm reapplies it each time, and the update loops ease the
	/// camera toward it.
	/// </summary>
	private static Vector2 WalkingPosition=new Vector2(0,0);
	private static bool _gyroChosen;
	private int MyTouchOwner;
	public static GameObject GetPlayer ()
	{
		return WorldTool.FindGameObject ("Player");
	}
	public static void HookOntoDroneAndLookAtPlayer ()
	{
		HookOntoDrone (GetPlayer (), false);
	}
	private static bool _setLastHelmRotation = false;
	public static void HookOntoDrone (GameObject lookAt,bool resetLast=true)
	{

		// Keeps the helm view angle so EnterHelm can restore it, but only when leaving the helm
		// after a first helm entry has set _setLastHelmRotation.
		if (_setLastHelmRotation && _instance.helmObject != null) _lastHelmRotation = _instance.transform.localRotation;
		_instance.helmObject = null;
		_instance.transform.SetParent (_instance.drone.transform);
		_instance.transform.localPosition = Vector3.zero;
		_instance.lookAt = lookAt;
		if(resetLast) _instance._lastLookAt = lookAt.transform.position;
		// Clearing the offset drops any forward or backward lead that GotBoatMessage set, so the
		// view aims at the target itself.
		_instance.lookAtOffset = 0;
		// Recomputes the gyro calibration against the new target, so an active gyro view starts
		// out facing it.
		_instance.ViewHasChanged ();
		if (onNotification != null)
			onNotification (CameraMessage.ClampedObjectChanged, _instance);
	}
	public static HookType GetHookedOnto ()
	{
		// The drone parent is checked first, so it wins even if helmObject were still set.
		if (_instance.transform.parent == _instance.drone.transform)
			return HookType.drone;
		if (_instance.helmObject != null)
			return HookType.helm;
		return HookType.none;
	}

	private static Quaternion _lastHelmRotation;
	public static void EnterHelm ()
	{
		_instance.lookAt = null;
		_instance.helmObject = GetPlayer ().GetComponent<BoatFloat> ();
		_instance.transform.SetParent (_instance.helmObject.transform);

		SetWalkingPosition (WalkingPosition);
		// The first entry starts at zero angles and sets the flag; later entries restore the
		// rotation HookOntoDrone saved on leaving.
		if (_setLastHelmRotation) _instance.transform.localRotation = _lastHelmRotation;
		else {
			_instance.transform.localEulerAngles = Vector3.zero;
			_setLastHelmRotation = true;
		}
		_instance.helmTransform=_instance.helmObject.transform;

		_instance.ResetGyro (GyroActive);
		_instance.ViewHasChanged ();
		if (onNotification != null)
			onNotification (CameraMessage.ClampedObjectChanged, _instance);
	}

	public static void SetWalkingPosition (Vector2 pos, bool resetViewAngle = false)
	{
		WalkingPosition = pos;
		// Setting the flag here also makes the next HookOntoDrone save the helm angle and
		// EnterHelm restore it.
		if (resetViewAngle) {
			_instance.transform.localEulerAngles = Vector3.zero;
			_setLastHelmRotation = true;
		}
	}
		
	public static void SetGyroSpeed (float f)
	{
		GyroSpeed = f;
		Preferences.SetFloat ("GyroSpeed", f); 
	}

	public static float GetRelativeRotationToPlayer ()
	{
		
		// Yaw difference between camera and player, passed through WorldTool.AngleCorrection.
		return WorldTool.AngleCorrection (Instance.transform.eulerAngles.y - Player.instance.transform.eulerAngles.y);
	}

	public static void SetGyroActive (bool b)
	{
		// _gyroChosen holds the user's choice, while GyroActive can be forced off by presentation
		// modes and is restored from _gyroChosen.
		_gyroChosen = GyroActive = b;

		_instance.ResetGyro (b);
		Preferences.SetBool ("GyroActive", b); 
	}

	public static void Blur ()
	{
		Blender (0.5f);
	}

	public static void Unblur ()
	{
		Blender (2);
	}

	private bool _blending = false;
	private float _blendval=0;
	private static Coroutine _blendfn;
	/// <summary>
	/// v is the overlay intensity to reach: Blur uses 0.5, Unblur uses 2. Only one blend runs at a
	/// time, so a new call stops the previous one; now=true jumps straight to the value.
	/// </summary>
	public static void Blender (float v,bool now=false)
	{
		if (_blendfn != null)
			_instance.StopCoroutine (_blendfn);
		_blendfn = _instance.StartCoroutine (_instance._blender (v,now));

	}

	/// <summary>
	/// Every 0.05 s of real time the intensity moves half the remaining distance, so it also runs
	/// while time is scaled to zero. From 0 to 2 it goes 1, 1.5, 1.75, 1.875, 1.9375, 1.96875,
	/// stopping after six steps because it is within 0.05, and then snaps to the exact value.
	/// </summary>
	private IEnumerator _blender (float v,bool now)
	{
		_blendval = v;
		_blending = true;
		var _blend = GetComponent<ScreenOverlay> ();
		_blend.enabled = true;
		if (!now) {
			while (_blending) {
				yield return new WaitForSecondsRealtime (0.05f);
				_blend.intensity = Mathf.Lerp (_blend.intensity, _blendval, 0.5f);
				_blending = Mathf.Abs (_blend.intensity - _blendval) > 0.05f;
			}
		}

		_blend.intensity = _blendval;
		_blending = false;
		// An intensity of 2 or more counts as fully clear, so the overlay component is switched
		// off.
		if (_blendval >= 2)
			_blend.enabled = false;
		_blendfn = null;
	}

	[NonSerialized]
	public BoatFloat helmObject;
	private float lookAtOffset;
	public GameObject WhiteOut;
	[NonSerialized]
	public Transform helmTransform;
	[NonSerialized]
	public GameObject lookAt;
	public float InverseDrag=-1;
	public float DragLookSpeed=1;
	private bool GyroDragInfo;
	public bool OffsetDragIsActive=true;
	public GameObject drone;
	public float BackwardFollowSpeed=0.3f;
	public float TouchBorder = 0.5f;
	public float ForwardLookToOffset=8f;
	public float BackwardLookToOffset=8f;
	public float OffsetHeightFactor=0.2f;
	public float BackwardLocation=1.25f;
	private float calibrationXAngle;
	private float calibrationYAngle;
	private float savedCalibrationXAngle;
	private float savedCalibrationYAngle;
	private float helmRotation;
	private Quaternion lastRot;
	public Shader BlurShader;
	void Start ()
	{
		lookAtOffset = 0;
		_instance = this;
		BoatFloat.onNotification += GotBoatMessage;
		PresentationMode.onNotification += GotPresentationModeMessage;

		SOLVIRAScene.onNotification += Scene_OnNotification;
		InverseDrag=Preferences.GetFloat ("CameraControl.InverseDrag", -1);
		SetGyroActive (Preferences.GetBool ("GyroActive",true));
		if (AppControl.VREnabled) {
			Debug.LogWarning ("IMPLEMENT VR CAMERA !!!!");
			SetGyroActive (false);
			StartCoroutine (_Update_VR ());
		} else {
			GyroSpeed = Preferences.GetFloat ("GyroSpeed", 10);
			StartCoroutine (_Update_Standard ());
		}
		// Started by name so OnDestroy can stop it by the same name.
		StartCoroutine ("StatusCheck");

		if (OffsetDragIsActive) {
			// This owner id lets touchNotification claim a touch so no other handler acts on the
			// same drag.
			MyTouchOwner = MultiTouchControl.GetNextOwnerId ();
			MultiTouchControl.onNotification += touchNotification;
		}
		WhiteOut.SetActive (false);


	}

	/// <summary>
	/// After one second it sends position and height once. Then, each second: Behind if camera and
	/// player forward differ by more than 100 degrees, sent only on change; HeightChanged when the
	/// whole-number part of y changes; PositionCHanged when horizontal drift from pos0 exceeds 5
	/// units. pos0 only moves 10% toward the camera, so steady travel keeps firing. The player is
	/// looked up once.
	/// </summary>
	IEnumerator StatusCheck ()
	{
		var player = GetPlayer ();
		CameraMessage last = CameraMessage.None;
		int lastHeight=0;
		Vector3 pos0 = transform.position;
		yield return new WaitForSeconds (1);
		if (onNotification != null) {
			onNotification (CameraMessage.PositionCHanged, this);
			onNotification (CameraMessage.HeightChanged, this);
		}
		while (true) {
			yield return new WaitForSeconds (1);
			CameraMessage msg = Vector3.Angle (transform.forward, player.transform.forward) > 100 ? CameraMessage.Behind : CameraMessage.BehindEnd;
			if (msg != last) {
				last = msg;
				if (onNotification != null)
					onNotification (msg, this);
			}
			if (lastHeight != (int)transform.position.y) {
				lastHeight = (int)transform.position.y;
				if (onNotification != null) {
					onNotification (CameraMessage.HeightChanged, this);
				}
			}

			Vector3 drift = transform.position - pos0;
			drift.y = 0;
				if (drift.sqrMagnitude > 25) {
					pos0 = Vector3.Lerp(pos0,transform.position,0.1f);
					if (onNotification != null) 
						onNotification (CameraMessage.PositionCHanged, this);
				}

			
		}
	}
	private void OnDestroy ()
	{
		StopCoroutine ("StatusCheck");
		BoatFloat.onNotification -= GotBoatMessage;
		PresentationMode.onNotification -= GotPresentationModeMessage;
		SOLVIRAScene.onNotification -= Scene_OnNotification;
		if (OffsetDragIsActive)
			MultiTouchControl.onNotification -= touchNotification;
		
	}

	private void Scene_OnNotification (SOLVIRAScene.Message msg, SOLVIRAScene scene, SimpleJSON.JSONNode N)
	{
		// Before a load the overlay is shown at once at intensity 0; after the load it fades to 2
		// and is then switched off.
		switch (msg) {
		case SOLVIRAScene.Message.WillLoad:
			Blender (0, true);
			break;
		case SOLVIRAScene.Message.HasLoaded:
			StartCoroutine (SceneLoadFlyShow ());
			Blender (2f);
			break;
		}
	}

	/// <summary>
	/// Faces the boat, then hooks onto a temporary point 500 units ahead and 500 below, so the
	/// calibration is computed against it. At the end of the frame it switches to looking at the
	/// player, and the point is destroyed 0.1 s later.
	/// </summary>
	private IEnumerator SceneLoadFlyShow ()
	{
		GameObject lookTarget = new GameObject ();
		transform.LookAt (Player.GetBoatFloat ().transform);
		lookTarget.transform.position = transform.position + Vector3.up * -500 + transform.forward * 500;
		HookOntoDrone (lookTarget, true);

		yield return new WaitForEndOfFrame ();
		HookOntoDroneAndLookAtPlayer ();
		Destroy (lookTarget, 0.1f);

	}

	IEnumerator TEST ()
	{
		while (true) {
			yield return new WaitForSeconds (5);
			HookOntoDroneAndLookAtPlayer ();
			yield return new WaitForSeconds (5);
			EnterHelm ();
		}
	}

	private void GotPresentationModeMessage (PresentationMode.ViewMode msg)
	{
		
		// Static turns the gyro off without touching _gyroChosen and sets the drone height factor
		// to 5; VR restores the user's gyro choice and enters the helm.
		switch (msg) {
		case PresentationMode.ViewMode.Static:
			GyroActive = false;
			HookOntoDroneAndLookAtPlayer ();
			DroneControl.SetCurrentHeight (5);
			break;
		case PresentationMode.ViewMode.VR:
			GyroActive = _gyroChosen;
			EnterHelm ();
			break;

		}
	}





	private void GotBoatMessage (BoatMessage msg, BoatFloat obj)
	{

		switch (msg) {

		// Passing 0 for height and behind leaves both unchanged in SetLocation, so Forward only
		// sets the look lead. Backward moves the drone to BackwardLocation times Behind and puts
		// the look point behind the target.
		case BoatMessage.Forward:
			DroneControl.SetLocation (0, 0, DroneControl.GetLocation ().rotation);
			lookAtOffset = ForwardLookToOffset;
			break;
		case BoatMessage.Backward:
			DroneControl.SetLocation (0, BackwardLocation, DroneControl.GetLocation ().rotation);
			lookAtOffset = -BackwardLookToOffset;
			break;
		}
	}

	private bool _calibrateInit=true;
	/// <summary>
	/// On the first call the defaults (X 0, Y -90) overwrite the Y value Calibrate just wrote, and
	/// they also become the saved values that ViewHasChanged restores.
	/// </summary>
	private void ResetGyro (bool active)
	{
		
		Input.gyro.enabled = active;
		if (active)
			Calibrate ();
		helmRotation = 0;
		if (_calibrateInit) {
			savedCalibrationXAngle = calibrationXAngle = 0f;
			savedCalibrationYAngle = calibrationYAngle = -90f;

			_calibrateInit = false;
		}
	}

	/// <summary>
	/// Converts the device attitude into a camera rotation with a 180-degree local roll and a world
	/// rotation. The resulting yaw is stored as the raw heading that ViewHasChanged subtracts from.
	/// </summary>
	private void _setTransformToGyro ()
	{
		transform.rotation = Input.gyro.attitude;
		transform.Rotate (0, 0, 180, Space.Self);
		transform.Rotate (90, 180, 0, Space.World);
		calibrationYAngle = transform.eulerAngles.y;
	}




	private void Calibrate ()
	{
		_setTransformToGyro ();
		lastRot = Input.gyro.attitude;
	}

	/// <summary>
	/// With a target, the current calibration is saved first. The Y calibration becomes the raw
	/// gyro yaw minus the yaw toward the target: raw 30 and target 10 give 20, and the loop's -20
	/// world turn brings the view to 10. X becomes half the negated pitch as reported by
	/// eulerAngles. Without a target, the saved values come back.
	/// </summary>
	private void ViewHasChanged ()
	{
		if (lookAt != null) {
			savedCalibrationXAngle = calibrationXAngle;
			savedCalibrationYAngle = calibrationYAngle;
			helmRotation = 0;

			var pos = lookAt.transform.position;
			_setTransformToGyro ();
			transform.LookAt (pos);
			calibrationYAngle -= transform.eulerAngles.y;
			calibrationXAngle = -transform.eulerAngles.x / 2f;
		} else {
			calibrationXAngle = savedCalibrationXAngle;
			calibrationYAngle = savedCalibrationYAngle;
		}
	}

	private Vector3 _lastLookAt;
	private IEnumerator _Update_Standard ()
	{
		while (true) {
			// Eases the camera toward the walking point at a rate of 5 times the frame time; this
			// runs in both gyro and look-at mode.
			if (helmObject) 
				transform.position = Vector3.Lerp (transform.position, helmObject.GetWalkingWorldPosition(WalkingPosition), Time.deltaTime * 5);

			if (GyroActive) {
				if (helmObject) {
	
					// compute relative "heading" (magnetometer) between helm and view
					helmRotation = helmTransform.eulerAngles.y;

				}
				// A speed of 10 or more uses the raw attitude; lower values smooth it with a lerp
				// factor of frame time times speed.
				if (GyroSpeed >= 10f)
					lastRot = Input.gyro.attitude;
				else {
					lastRot = Quaternion.Lerp (lastRot, Input.gyro.attitude, Time.deltaTime * GyroSpeed);
				}
				transform.rotation = lastRot;
				transform.Rotate (calibrationXAngle, 0, 180, Space.Self);
				transform.Rotate (90, 180, 0, Space.World);
				transform.Rotate (0f, -calibrationYAngle + helmRotation, 0, Space.World);
			} else if (lookAt != null) {
				_lastLookAt = lookAt.transform.position;
				// The lead eases toward lookAtOffset at BackwardFollowSpeed and scales with camera
				// height. An offset of 8 at height 10 with factor 0.2 aims 16 units ahead of the
				// target; values within 0.1 are ignored.
				_smoothedLookAtOffset += (lookAtOffset - _smoothedLookAtOffset) * Time.deltaTime * BackwardFollowSpeed;
				if(Mathf.Abs(_smoothedLookAtOffset)>0.1f)
					_lastLookAt += lookAt.transform.forward * _smoothedLookAtOffset * (transform.position.y * OffsetHeightFactor);

				var rot0 = transform.rotation;
				transform.LookAt (_lastLookAt);
				var rot1 = transform.rotation;
				// A lerp factor of the frame time only partly turns toward the look point, so the
				// camera swings smoothly.
				transform.rotation = Quaternion.Lerp (rot0, rot1, Time.deltaTime);
			}
			yield return new WaitForEndOfFrame ();
		}
	}

	private IEnumerator _Update_VR ()
	{
		while (true) {
			// The VR loop only moves the camera with the helm and never changes its rotation.
			if (helmObject) 
				transform.position = Vector3.Lerp (transform.position, helmObject.GetWalkingWorldPosition(WalkingPosition), Time.deltaTime * 5);
			yield return new WaitForEndOfFrame ();
		}
	}

	#region MOVE CAMERA BY DRAGGING
	Vector3 _rotation0;
	float _calibrationX0;
	float _calibrationY0;
	float _smoothedLookAtOffset=0;
	bool _drag=false;
	GameObject _savLookat;
	// Camera Rotation 
	private void touchNotification (MTouch mt)
	{
		// Touches owned by another handler are ignored. A moving unowned touch is claimed, and
		// only touches that began above TouchBorder of the screen height count; Unity measures y
		// from the bottom, so 0.5 means the upper half.
		if (mt.ownerId > MultiTouchControl.NoOwner && mt.ownerId != MyTouchOwner)
			return;
		switch (mt.phase) {
		case TouchPhase.Moved:
		case TouchPhase.Stationary:
			if (mt.lastPosition != mt.nowPosition)
				mt.ownerId = MyTouchOwner;
			
			if (mt.ownerId == MyTouchOwner && mt.beganPosition.y > Screen.height * TouchBorder) {
				
				// The drag is measured from the start point, and InverseDrag's default of -1 flips
				// its direction. Past about 14 pixels (squared length 200) it counts as a drag:
				// the look target is suspended so the update loop stops turning toward it.
				Vector2 v = (mt.nowPosition - mt.beganPosition) * InverseDrag;
				if (!_drag && v.sqrMagnitude > 200) {
					Signal.Fire ("camera-rotate-begin");
					_savLookat = lookAt;
					lookAt = null;
					_drag = true;
				}

				if (GyroActive) {
					// With the gyro on, dragging shifts the calibration from its value at touch
					// start, and pitch is limited to -70 to 45.
					calibrationYAngle =_calibrationY0 + v.x * DragLookSpeed;
					calibrationXAngle = Mathf.Clamp(_calibrationX0 - v.y * DragLookSpeed,-70,45);
					if (GyroDragInfo) {
						
						UIMessage.DisplayCentered ("gyro.msg.offset", 3f);
						GyroDragInfo = false;
					}
				} else {
					// Without the gyro, the target rotation is built from the rotation at touch
					// start, with pitch clamped to -85 to 45, and eased at 5 times the frame time
					// per event.
					float x = WorldTool.AngleCorrection (_rotation0.x) + v.y * DragLookSpeed;
					Quaternion qTo = Quaternion.Euler (Mathf.Clamp (x,-85,45), _rotation0.y - v.x * DragLookSpeed, 0);
					transform.rotation = Quaternion.Lerp (transform.rotation, qTo,  5*Time.deltaTime);
				}
			}

			break;
		case TouchPhase.Began:

			// Saves the starting rotation and calibration that the Moved case offsets from.
			_rotation0 =transform.eulerAngles;
			_calibrationX0 = calibrationXAngle;
			_calibrationY0 = calibrationYAngle;
			break;
		case TouchPhase.Ended:
			// The suspended target is restored once, by the touch that ends the drag.
			if (_savLookat != null) {
				lookAt = _savLookat;
				_savLookat = null;
			}
			if (_drag) {
				Signal.Fire ("camera-rotate-end");
				_drag = false;
			}
			break;
		}
	}
	#endregion

}
