using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's boat. Floats on the Ocean by lift at its hull points and turns the shared BProps
/// of throttles, rudder, prop walk and keel into forces. Hangs its fenders and makes its line
/// mount points from its BoatParam, and tells listeners when it spawns, is teleported, changes its
/// direction of travel or removes its fenders.
/// </summary>
public class BoatFloat : MonoBehaviour {

	public delegate void BoatNotification(BoatMessage msg, BoatFloat obj);
	public static event BoatNotification onNotification;

	public BoatParam BoatConfig;
	public GameObject Verklicker;
	// Contacts slower than ScratchSpeed are ignored, slower than ImpactSpeed they scratch;
	// an impact at FatalSpeed costs the whole health.
	public float ScratchSpeed = 0.2f;
	public float ImpactSpeed = 1f;
	public float FatalSpeed = 5f;
	public float PropellerRadius = 0.5f;

	[NonSerialized] public Rigidbody rbody;
	[NonSerialized] public BProp keelLength;
	[NonSerialized] public bool backward;
	[NonSerialized] public bool[] EngineDamaged;
	[NonSerialized] public float[] EnginePowers;
	[NonSerialized] public float[] EngineTemperature;

	// Sideways push per thrust astern; the sign picks the side, positive moves the stern to port.
	public float PropWalkForce {
		get { return propWalk.asFloat; }
		set { propWalk.asFloat = value; }
	}

	// Engine power follows its throttle by this much per second.
	const float EngineResponse = 1f;
	// A move further than this between two physics steps is a teleport.
	const float TeleportDistance = 1f;

	static BoatFloat current;
	static bool settingsRegistered = false;

	Ocean ocean;
	BProp[] throttles;
	BProp ruder;
	BProp propWalk;
	int[] thrusters = new int[2];
	float rpmPlayed;
	Vector3 lastPosition;
	bool fendersHung = false;
	List<FenderInfo> fenders = new List<FenderInfo>();
	List<MountPointInfo> mountPoints = new List<MountPointInfo>();

	public static BoatFloat GetCurrent() {
		return current;
	}

	void Awake() {
		current = this;
		rbody = GetComponent<Rigidbody>();
	}

	void Start() {
		ocean = Ocean.Singleton;
		lastPosition = transform.position;

		int n = BoatConfig.Engines.Count;
		EngineDamaged = new bool[n];
		EnginePowers = new float[n];
		EngineTemperature = new float[n];
		throttles = new BProp[n];
		for (int i = 0; i < n; i++) throttles[i] = BProp.Use("BoatThrottle" + i);
		ruder = BProp.Use("BoatRuder");

		// Defaults as SettingHandler_Boat restores them when settings.json has none.
		keelLength = BProp.Use("BoatKeelLength");
		keelLength.asFloat = 0.3f;
		propWalk = BProp.Use("BoatPropWalkIntensity");
		PropWalkForce = 0.4f * BoatConfig.PropWalkForce;
		// Settings keeps one handler per key for the life of the app; the values live in the shared BProps.
		if (!settingsRegistered) {
			Settings.Register("Boat", new SettingHandler_Boat(this));
			settingsRegistered = true;
		}

		foreach (MountPoint mp in BoatConfig.MountPoints) {
			// GameObject stays unset on the MountPoint, so its positions stay in the boat's space.
			GameObject g = new GameObject(mp.Id);
			g.transform.SetParent(transform);
			g.transform.localPosition = mp.GetPositionScaled();
			mountPoints.Add(new MountPointInfo { mountPoint = mp, gameObject = g });
		}

		StartCoroutine(_spawned());
	}

	// One frame later, so that listeners subscribing in their own Start hear it.
	IEnumerator _spawned() {
		yield return null;
		_notify(BoatMessage.Spawned);
	}

	void OnDestroy() {
		if (current == this) current = null;
	}

	void _notify(BoatMessage msg) {
		if (onNotification != null) onNotification(msg, this);
	}

	public BoatParam GetBoatConfig() {
		return BoatConfig;
	}

	public Rigidbody GetRigidbody() {
		return rbody;
	}

	public Vector3 GetWalkingWorldPosition(Vector2 walkingPosition) {
		return transform.TransformPoint(BoatConfig.EyePosition + new Vector3(walkingPosition.x, 0, walkingPosition.y));
	}

	#region Engines, rudder and thrusters

	public bool engineDamaged(int idx) {
		return EngineDamaged[idx];
	}

	public float getEngineRPM(int idx) {
		return EngineDamaged[idx] ? 0f : Mathf.Abs(EnginePowers[idx]);
	}

	public bool EnginesAreIdle() {
		foreach (float p in EnginePowers) {
			if (Mathf.Abs(p) > 0.05f) return false;
		}
		return true;
	}

	public void AllEnginesStop() {
		for (int i = 0; i < throttles.Length; i++) {
			throttles[i].asFloat = 0f;
			EnginePowers[i] = 0f;
		}
		AudioManager.Instance.StopMotor();
		rpmPlayed = 0f;
	}

	public void RudderToCenter() {
		ruder.asFloat = 0f;
	}

	// direction 1 pushes that end of the boat to port, -1 to starboard.
	public void SetThrusterActive(BoatThrusterType type, bool active, int direction) {
		thrusters[(int)type] = active ? direction : 0;
		AudioManager.Instance.PlayThruster(thrusters[0] != 0 || thrusters[1] != 0);
	}

	#endregion

	void FixedUpdate() {

		if ((transform.position - lastPosition).magnitude > TeleportDistance) _notify(BoatMessage.Teleported);
		lastPosition = transform.position;
		if (rbody.isKinematic) return;

		float dt = Time.fixedDeltaTime;
		Vector3 forward = transform.forward;
		Vector3 right = transform.right;

		// Lift and water resistance at each hull point; the points spread them over the hull, so
		// they also right the boat and damp its rolling, pitching and turning.
		Vector3[] hull = BoatConfig.HullPoints;
		float pointMass = rbody.mass / hull.Length;
		float lateral = BoatConfig.LateralDrag * (0.25f + keelLength.asFloat);
		foreach (Vector3 hp in hull) {
			Vector3 p = transform.TransformPoint(hp);
			float lift = Mathf.Clamp(1f + (ocean.GetWaterHeightAtLocation2(p.x, p.z) - p.y) / BoatConfig.FloatRange, 0f, 3f);
			if (lift <= 0f) continue;
			Vector3 v = rbody.GetPointVelocity(p);
			rbody.AddForceAtPosition(pointMass * ((-Physics.gravity.y * lift - BoatConfig.HeaveDamping * v.y) * Vector3.up - lateral * Vector3.Dot(v, right) * right), p);
		}
		float ahead = Vector3.Dot(rbody.velocity, forward);
		rbody.AddForce(forward * (-rbody.mass * BoatConfig.ForwardDrag * ahead * Mathf.Abs(ahead)));

		// Engines: power follows the throttle; astern the propeller also walks the stern sideways.
		float wash = 0f;
		float rpm = 0f;
		for (int i = 0; i < EnginePowers.Length; i++) {
			Engine e = BoatConfig.Engines[i];
			float target = EngineDamaged[i] ? 0f : throttles[i].asFloat;
			EnginePowers[i] = Mathf.Clamp(target, EnginePowers[i] - EngineResponse * dt, EnginePowers[i] + EngineResponse * dt);
			float thrust = e.Power * EnginePowers[i] * (EnginePowers[i] < 0f ? BoatConfig.ReverseEfficiency : 1f);
			Vector3 at = transform.TransformPoint(e.Position);
			rbody.AddForceAtPosition(forward * thrust, at);
			if (thrust < 0f) rbody.AddForceAtPosition(right * (PropWalkForce * thrust), at);
			else wash += thrust;
			rpm = Mathf.Max(rpm, getEngineRPM(i));
			// Warms up to between 0.6 idling and 1 at full power over about 20 s; a broken one cools down.
			EngineTemperature[i] += ((EngineDamaged[i] ? 0f : 0.6f + 0.4f * getEngineRPM(i)) - EngineTemperature[i]) * 0.05f * dt;
		}
		// The rudder turns the water passing it, from the boat's speed and from the propellers'
		// wash, so it also steers when going astern (the other way) and when starting off.
		float steer = BoatConfig.RudderForce * ahead * Mathf.Abs(ahead) + BoatConfig.PropWash * wash;
		rbody.AddForceAtPosition(right * (-ruder.asFloat * steer), transform.TransformPoint(BoatConfig.RudderPosition));

		for (int t = 0; t < thrusters.Length; t++) {
			if (thrusters[t] != 0) rbody.AddForceAtPosition(right * (-thrusters[t] * BoatConfig.ThrusterForce), transform.TransformPoint(BoatConfig.ThrusterPositions[t]));
		}

		if (backward ? ahead > 0.1f : ahead < -0.1f) {
			backward = !backward;
			_notify(backward ? BoatMessage.Backward : BoatMessage.Forward);
		}
		if (Mathf.Abs(rpm - rpmPlayed) > 0.01f) {
			AudioManager.Instance.PlayMotor(rpm);
			rpmPlayed = rpm;
		}
	}

	void OnCollisionEnter(Collision collision) {

		// The boat's own fenders rub against its hull.
		if (collision.collider.GetComponentInParent<BoatFloat>() == this) return;
		// So do its own lines, the segments that SegmentedRope names "RopeSeg-<guid>-<n>".
		if (collision.gameObject.name.StartsWith("RopeSeg-")) return;

		float speed = collision.relativeVelocity.magnitude;
		Vector3 point = collision.contacts[0].point;
		Vector3 local = transform.InverseTransformPoint(point);
		Health health = Player.Health();

		for (int i = 0; i < EnginePowers.Length; i++) {
			if (!EngineDamaged[i] && Mathf.Abs(EnginePowers[i]) > 0.1f && Vector3.Distance(local, BoatConfig.Engines[i].Position) < PropellerRadius) {
				EngineDamaged[i] = true;
				AudioManager.Instance.PlayMotorDamaged();
				health.TrackDamagePropeller(i, local);
			}
		}
		if (speed >= ImpactSpeed) {
			AudioManager.Instance.PlayCrash(speed / FatalSpeed, point);
			health.TrackDamageImpact(speed / FatalSpeed, local);
			CloseUpController.MakeTemporarySnapshotLookingToPlayer(point, 1, 2, 5, 3, CrashVisualiser.Type.Kawoom, "closeup.crash");
		} else if (speed >= ScratchSpeed) {
			AudioManager.Instance.PlayScratch(speed / ImpactSpeed, point);
			health.TrackDamageScratch(speed / ImpactSpeed, local);
		}
	}

	#region Fenders

	// Hangs the fenders at the fender points while Fender.IsActive, and removes them when it is
	// switched off.
	void Update() {
		if (Fender.IsActive == fendersHung) return;
		fendersHung = Fender.IsActive;
		if (fendersHung) {
			foreach (FenderPoint fp in BoatConfig.FenderPoints) {
				GameObject f = Fender.CreateAtSurface(BoatConfig.FenderPrefab, fp.GetPositionScaled(), fp.Radius, BoatConfig.FenderRopeLength, gameObject);
				FenderInfo fi = new FenderInfo { objectFloat = this, fenderPoint = fp, gameObject = f, fenderObject = f.GetComponentInChildren<Collider>().gameObject };
				UpdateFenderInfo(fi);
				fenders.Add(fi);
			}
		} else {
			foreach (FenderInfo fi in fenders) Fender.Remove(fi.gameObject);
			fenders.Clear();
			_notify(BoatMessage.DestroyFenders);
		}
	}

	public List<FenderInfo> GetFenders() {
		return fenders;
	}

	/// <summary>
	/// The point nearest to pos (by x and z) on the closed line through the fender points, in the
	/// fender points' unscaled space; its height is interpolated between them.
	/// </summary>
	public Vector3 GetInterpolatedFenderPosition(Vector3 pos) {
		List<FenderPoint> fp = BoatConfig.FenderPoints;
		Vector3 best = pos;
		float bestDistance = float.MaxValue;
		for (int i = 0; i < fp.Count; i++) {
			Vector3 a = fp[i].Position;
			Vector3 ab = fp[(i + 1) % fp.Count].Position - a;
			ab.y = 0;
			Vector3 ap = pos - a;
			ap.y = 0;
			float t = ab.sqrMagnitude > 0f ? Mathf.Clamp(Vector3.Dot(ap, ab) / ab.sqrMagnitude, 0f, 1f) : 0f;
			Vector3 q = Vector3.Lerp(a, fp[(i + 1) % fp.Count].Position, t);
			float d = (ab * t - ap).sqrMagnitude;
			if (d < bestDistance) {
				bestDistance = d;
				best = q;
			}
		}
		return best;
	}

	// pos is in the fender point's unscaled space, as GetInterpolatedFenderPosition gives it.
	public void MoveFenderTo(Fender.MoveState state, GameObject fender, Vector3 pos, bool ignoreCollider) {
		FenderInfo fi = fenders.Find(f => f.gameObject == fender);
		Fender.MoveTo(state, fender, Vector3.Scale(pos, fi.fenderPoint.PositionScale), gameObject, ignoreCollider);
	}

	public void UpdateFenderInfo(FenderInfo fenderInfo) {
		fenderInfo.localPosition = fenderInfo.gameObject.transform.localPosition;
	}

	#endregion

	public List<MountPointInfo> GetMountPoints() {
		return mountPoints;
	}
}
