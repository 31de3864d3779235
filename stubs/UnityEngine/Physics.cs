// Stand-in for UnityEngine physics (UnityEngine.PhysicsModule): plain rigid bodies integrated each fixed step, colliders as
// boxes, ray casts, oriented-box trigger/collision messages with separation, joints as stiff point constraints.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Simulate runs the whole physics loop once per fixed step. ConstantForce components add their
	/// forces, and each body's Begin folds pending forces and gravity into its velocities. Joints
	/// then run ten solver passes and may break, bodies integrate, and Contacts sweeps collider
	/// bounds along x to find overlapping pairs, sends trigger and collision messages and pushes
	/// solid pairs apart. Every collider shape except the sphere is handled as a box, so capsules
	/// and mesh colliders collide and take ray hits by their box, unlike Unity, which uses the real
	/// shapes.
	/// </summary>
	public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }
	/// <summary>
	/// The defined values match Unity's, but FreezePositionY, FreezeRotationX, FreezeRotationZ and
	/// the combined FreezePosition and FreezeAll are absent, so code that uses them does not
	/// compile against this stub.
	/// </summary>
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionZ = 8, FreezeRotationY = 32,
		FreezeRotation = 112
	}
	public enum RigidbodyInterpolation { None, Interpolate }
	public enum QueryTriggerInteraction { UseGlobal, Collide }

	public class PhysicMaterial : Object
	{
		public float bounciness { get; set; }
		public float dynamicFriction { get; set; } = 0.6f;
	}

	public class Rigidbody : Component
	{
		public float mass { get; set; } = 1;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		public RigidbodyConstraints constraints { get; set; }
		/// <summary>
		/// interpolation is only stored. Nothing in this stub reads it, so bodies are never
		/// smoothed between steps as Unity does with Interpolate.
		/// </summary>
		public RigidbodyInterpolation interpolation { get; set; }
		public float maxAngularVelocity { get; set; } = 7;
		public float maxDepenetrationVelocity { get; set; } = 1e32f;
		public bool freezeRotation
		{
			get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
			set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
		}
		Vector3? comSet;
		public Vector3 centerOfMass { get { Props(); return comL; } set { comSet = value; propsAt = -1; } }
		public Vector3 worldCenterOfMass => position + rotation * centerOfMass;
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

		Vector3 pImp, pDv, pAImp, pDw, comL, inertia, kinVel;
		Vector3? movePos;
		int propsAt = -1;

		static void Add(ref Vector3 imp, ref Vector3 dv, Vector3 f, ForceMode m)
		{
			if (m == ForceMode.Force || m == ForceMode.Acceleration) f *= Time.fixedDeltaTime;
			if (m == ForceMode.Force || m == ForceMode.Impulse) imp += f; else dv += f;
		}
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => Add(ref pImp, ref pDv, force, mode);
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(rotation * force, mode);
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => Add(ref pAImp, ref pDw, torque, mode);
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(rotation * torque, mode);
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}
		public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
		public void MovePosition(Vector3 position) => movePos = position;

		// Mass properties in the body's frame (unscaled, rotated with the body): a box over the attached solid colliders.
		void Props()
		{
			if (propsAt == Physics.steps) return;
			propsAt = Physics.steps;
			Quaternion inv = Quaternion.Inverse(rotation);
			Vector3 p = position;
			Bounds b = new Bounds(Vector3.zero, Vector3.one);
			bool any = false;
			foreach (var c in GetComponentsInChildren<Collider>())
				if (c.enabled && !c.isTrigger && c.attachedRigidbody == this)
					foreach (var w in c.Corners())
					{
						Vector3 l = inv * (w - p);
						if (!any) { b = new Bounds(l, Vector3.zero); any = true; } else b.Encapsulate(l);
					}
			comL = comSet ?? b.center;
			Vector3 s = b.size;
			inertia = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12) + Vector3.one * 1e-4f;
		}
		Vector3 Free(Vector3 v, int bit)
		{
			int c = (int)constraints >> bit;
			return new Vector3((c & 1) != 0 ? 0 : v.x, (c & 2) != 0 ? 0 : v.y, (c & 4) != 0 ? 0 : v.z);
		}
		internal float InvMass => isKinematic ? 0 : 1 / mass;
		internal Vector3 Vel => isKinematic ? kinVel : velocity;
		internal Vector3 AngVel => isKinematic ? Vector3.zero : angularVelocity;
		internal Vector3 PointVel(Vector3 p) => isKinematic ? kinVel : GetPointVelocity(p);
		internal Vector3 InvI(Vector3 t)
		{
			if (isKinematic) return Vector3.zero;
			Props();
			Quaternion r = rotation;
			Vector3 l = Quaternion.Inverse(r) * t;
			return Free(r * new Vector3(l.x / inertia.x, l.y / inertia.y, l.z / inertia.z), 4);
		}
		internal void Impulse(Vector3 j, Vector3 at, float scale)
		{
			if (isKinematic) return;
			velocity += Free(j * (scale / mass), 1);
			angularVelocity += InvI(Vector3.Cross(at - worldCenterOfMass, j)) * scale;
		}
		internal void AngularImpulse(Vector3 l, float scale) { if (!isKinematic) angularVelocity += InvI(l) * scale; }
		internal void Shift(Vector3 d) { if (!isKinematic) Keep(() => transform.position += Free(d, 1)); }
		// Physics places each body in the world: moving one leaves the dynamic bodies below it in the hierarchy where they are.
		void Keep(Action move)
		{
			var below = GetComponentsInChildren<Rigidbody>().Where(k => k != this && !k.isKinematic).Select(k => (k.transform, k.position, k.rotation)).ToArray();
			move();
			foreach (var (t, p, r) in below) { t.rotation = r; t.position = p; }
		}

		internal void Begin(float dt)
		{
			Props();
			kinVel = Vector3.zero;
			if (movePos.HasValue) { if (isKinematic) kinVel = (movePos.Value - position) / dt; position = movePos.Value; movePos = null; }
			if (!isKinematic)
			{
				velocity = Free(velocity + pImp / mass + pDv + (useGravity ? Physics.gravity * dt : Vector3.zero), 1);
				angularVelocity = Free(angularVelocity + InvI(pAImp) + pDw, 4);
			}
			pImp = pDv = pAImp = pDw = Vector3.zero;
		}
		internal void Integrate(float dt)
		{
			if (isKinematic) return;
			velocity *= 1 / (1 + drag * dt);
			Vector3 w = angularVelocity * (1 / (1 + angularDrag * dt));
			if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
			angularVelocity = w;
			Quaternion r = rotation;
			Vector3 c = position + r * comL + velocity * dt;
			float a = w.magnitude * dt * Mathf.Rad2Deg;
			if (a > 0) r = (Quaternion.AngleAxis(a, w) * r).normalized;
			Keep(() => { transform.rotation = r; transform.position = c - r * comL; });
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public float contactOffset { get; set; } = 0.01f;
		public PhysicMaterial material { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		internal virtual void Box(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.one; }
		internal Vector3[] Corners()
		{
			Box(out var c, out var s);
			var r = new Vector3[8];
			for (int i = 0; i < 8; i++) r[i] = transform.TransformPoint(c + Vector3.Scale(s * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
			return r;
		}
		// The collider's box in the world, turned as a box collider is (the other shapes by their bounds): its centre, the three
		// half edges and their turn.
		internal Vector3[] Frame(out Vector3 center, out Quaternion turn)
		{
			var h = new Vector3[3];
			if (!(this is BoxCollider))
			{
				Bounds b = bounds;
				center = b.center; turn = Quaternion.identity;
				for (int i = 0; i < 3; i++) h[i][i] = b.extents[i];
				return h;
			}
			Box(out var c, out var s);
			center = transform.TransformPoint(c); turn = transform.rotation;
			for (int i = 0; i < 3; i++) { Vector3 e = Vector3.zero; e[i] = s[i] * 0.5f; h[i] = transform.TransformPoint(c + e) - center; }
			return h;
		}
		public Bounds bounds
		{
			get
			{
				if (this is SphereCollider sc)
				{
					Vector3 ls = transform.lossyScale;
					float r = sc.radius * Math.Max(Math.Abs(ls.x), Math.Max(Math.Abs(ls.y), Math.Abs(ls.z)));
					return new Bounds(transform.TransformPoint(sc.center), Vector3.one * (2 * r));
				}
				var cs = Corners();
				var b = new Bounds(cs[0], Vector3.zero);
				foreach (var p in cs) b.Encapsulate(p);
				return b;
			}
		}
		public Vector3 ClosestPoint(Vector3 position)
		{
			Box(out var c, out var s);
			Vector3 l = transform.InverseTransformPoint(position) - c, e = s * 0.5f;
			l = this is SphereCollider ? Vector3.ClampMagnitude(l, e.x) : Vector3.Max(-e, Vector3.Min(e, l));
			return transform.TransformPoint(c + l);
		}
		// Ray against the collider's own box (or sphere) in its local space; origins inside do not hit, as in Unity.
		internal bool Cast(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = default;
			Box(out var c, out var s);
			Vector3 o = transform.InverseTransformPoint(ray.origin) - c, d = transform.InverseTransformPoint(ray.origin + ray.direction) - c - o, e = s * 0.5f, n = Vector3.zero;
			float tn = float.NegativeInfinity, tf = float.PositiveInfinity;
			if (this is SphereCollider)
			{
				float a = Vector3.Dot(d, d), b = Vector3.Dot(o, d), q = Vector3.Dot(o, o) - e.x * e.x, disc = b * b - a * q;
				if (disc < 0 || a == 0) return false;
				tn = (-b - Mathf.Sqrt(disc)) / a; tf = tn;
				n = o + d * tn;
			}
			else
				for (int i = 0; i < 3; i++)
				{
					if (Math.Abs(d[i]) < 1e-9f) { if (Math.Abs(o[i]) > e[i]) return false; continue; }
					float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
					if (Math.Min(t1, t2) > tn) { tn = Math.Min(t1, t2); n = Vector3.zero; n[i] = d[i] > 0 ? -1 : 1; }
					tf = Math.Min(tf, Math.Max(t1, t2));
				}
			if (tn > tf || tn < 0 || tn > maxDistance) return false;
			Vector3 ls = transform.lossyScale;
			hit = new RaycastHit { point = ray.GetPoint(tn), distance = tn, collider = this,
				normal = (transform.rotation * new Vector3(n.x / ls.x, n.y / ls.y, n.z / ls.z)).normalized };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override void Box(out Vector3 c, out Vector3 s) { c = center; s = size; }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override void Box(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * (2 * radius); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2;
		public int direction { get; set; } = 1;
		internal override void Box(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * (2 * radius); s[direction] = Math.Max(height, 2 * radius); }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		internal override void Box(out Vector3 c, out Vector3 s)
		{
			var v = sharedMesh != null ? sharedMesh.vertices : null;
			if (v == null || v.Length == 0) { base.Box(out c, out s); return; }
			var b = new Bounds(v[0], Vector3.zero);
			foreach (var p in v) b.Encapsulate(p);
			c = b.center; s = b.size;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
		public float separation { get; internal set; }
	}

	public class Collision
	{
		internal Collision(Collider other, Vector3 relativeVelocity, Vector3 impulse, ContactPoint[] contacts)
		{
			collider = other; rigidbody = other.attachedRigidbody; this.relativeVelocity = relativeVelocity; this.impulse = impulse; this.contacts = contacts;
		}
		public Collider collider { get; }
		public Rigidbody rigidbody { get; }
		public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
		public Vector3 relativeVelocity { get; }
		public Vector3 impulse { get; }
		public ContactPoint[] contacts { get; }
	}

	public class ConstantForce : Behaviour
	{
		public Vector3 force { get; set; }
		public Vector3 relativeForce { get; set; }
		public Vector3 torque { get; set; }
		public Vector3 relativeTorque { get; set; }
	}

	public class Joint : Component
	{
		Rigidbody cb;
		Vector3 an, can;
		bool auto = true, dirty = true, broken;
		Quaternion rel0 = Quaternion.identity;
		Vector3 accF, accT;
		internal Rigidbody body;
		public Rigidbody connectedBody { get => cb; set { cb = value; dirty = true; } }
		public Vector3 anchor { get => an; set { an = value; dirty = true; } }
		public Vector3 connectedAnchor { get => can; set => can = value; }
		public bool autoConfigureConnectedAnchor { get => auto; set { auto = value; dirty = true; } }
		public Vector3 axis { get; set; } = Vector3.right;
		public float breakForce { get; set; } = Mathf.Infinity;
		public float breakTorque { get; set; } = Mathf.Infinity;
		public bool enableCollision { get; set; }
		public bool enablePreprocessing { get; set; } = true;
		public float massScale { get; set; } = 1;
		public float connectedMassScale { get; set; } = 1;
		public Vector3 currentForce { get; private set; }
		public Vector3 currentTorque { get; private set; }

		internal bool Prepare()
		{
			body = GetComponent<Rigidbody>();
			if (broken || body == null) return false;
			if (dirty)
			{
				dirty = false;
				if (auto) { Vector3 a = transform.TransformPoint(an); can = cb != null ? cb.transform.InverseTransformPoint(a) : a; }
				rel0 = Quaternion.Inverse(cb != null ? cb.rotation : Quaternion.identity) * body.rotation;
			}
			accF = accT = Vector3.zero;
			return true;
		}
		// One Gauss-Seidel pass: impulses at the anchors remove the relative velocity plus a fifth of the separation per step.
		internal void Solve(float dt)
		{
			Rigidbody b = cb != null ? cb : null;
			float sa = massScale, sb = connectedMassScale;
			Vector3 pa = transform.TransformPoint(an), pb = b != null ? b.transform.TransformPoint(can) : can;
			Vector3 ra = pa - body.worldCenterOfMass, rb = b != null ? pb - b.worldCenterOfMass : Vector3.zero, err = pa - pb;
			for (int i = 0; i < 3; i++)
			{
				Vector3 e = Vector3.zero; e[i] = 1;
				float k = body.InvMass * sa + Vector3.Dot(Vector3.Cross(body.InvI(Vector3.Cross(ra, e)), ra), e) * sa;
				if (b != null) k += b.InvMass * sb + Vector3.Dot(Vector3.Cross(b.InvI(Vector3.Cross(rb, e)), rb), e) * sb;
				if (k <= 0) continue;
				Vector3 v = body.PointVel(pa) - (b != null ? b.PointVel(pb) : Vector3.zero);
				Vector3 p = e * (-(v[i] + 0.2f / dt * err[i]) / k);
				body.Impulse(p, pa, sa);
				if (b != null) b.Impulse(-p, pb, sb);
				accF += p;
			}
			if (!(this is FixedJoint)) return;
			Quaternion q = body.rotation * Quaternion.Inverse((b != null ? b.rotation : Quaternion.identity) * rel0);
			Vector3 ang = new Vector3(q.x, q.y, q.z) * (q.w < 0 ? -2 : 2);
			for (int i = 0; i < 3; i++)
			{
				Vector3 e = Vector3.zero; e[i] = 1;
				float k = body.InvI(e)[i] * sa + (b != null ? b.InvI(e)[i] * sb : 0);
				if (k <= 0) continue;
				float w = body.AngVel[i] - (b != null ? b.AngVel[i] : 0);
				Vector3 l = e * (-(w + 0.2f / dt * ang[i]) / k);
				body.AngularImpulse(l, sa);
				if (b != null) b.AngularImpulse(-l, sb);
				accT += l;
			}
		}
		internal void Finish(float dt)
		{
			currentForce = accF / dt;
			currentTorque = accT / dt;
			if (currentForce.magnitude <= breakForce && currentTorque.magnitude <= breakTorque) return;
			broken = true;
			gameObject.SendMessage("OnJointBreak", currentForce.magnitude, SendMessageOptions.DontRequireReceiver);
			Destroy(this);
		}
	}

	public class FixedJoint : Joint { }
	/// <summary>
	/// A HingeJoint gets only the anchor-point constraint, because axis is never read. The body can
	/// therefore turn about any axis, unlike Unity's hinge, which allows rotation only about axis.
	/// </summary>
	public class HingeJoint : Joint { }

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		public static bool queriesHitTriggers { get; set; } = true;
		internal static int steps;
		/// <summary>
		/// Solid pairs count as touching up to this distance apart. Each collider's contactOffset
		/// is never read, unlike Unity, which uses the contact offsets of both colliders for this
		/// distance.
		/// </summary>
		const float Margin = 0.01f;

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, queryTriggerInteraction);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var h = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
			hitInfo = h.Length > 0 ? h[0] : default;
			return h.Length > 0;
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
		// Hits sorted nearest first.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			// Unity's RaycastAll returns hits in no defined order. The sorting here belongs to
			// this stub only, so code that relies on it may behave differently in Unity.
			bool trig = queryTriggerInteraction == QueryTriggerInteraction.Collide || queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
			var hits = new List<RaycastHit>();
			foreach (var c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && (trig || !c.isTrigger) && (layerMask & 1 << c.gameObject.layer) != 0 && c.Cast(ray, maxDistance, out var h)) hits.Add(h);
			return hits.OrderBy(h => h.distance).ToArray();
		}

		class PairEq : IEqualityComparer<(Collider, Collider)>
		{
			public bool Equals((Collider, Collider) p, (Collider, Collider) q) =>
				ReferenceEquals(p.Item1, q.Item1) && ReferenceEquals(p.Item2, q.Item2) || ReferenceEquals(p.Item1, q.Item2) && ReferenceEquals(p.Item2, q.Item1);
			public int GetHashCode((Collider, Collider) p) =>
				System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item1) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item2);
		}
		static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>(new PairEq());

		static Physics() => StandIn.Loop.Resetting += Reset;
		static void Reset()
		{
			touching.Clear();
			gravity = new Vector3(0, -9.81f, 0);
			queriesHitTriggers = true;
		}

		internal static void Simulate(float dt)
		{
			steps++;
			foreach (var f in Object.FindObjectsOfType<ConstantForce>())
			{
				var rb = f.GetComponent<Rigidbody>();
				if (!f.enabled || rb == null) continue;
				rb.AddForce(f.force); rb.AddRelativeForce(f.relativeForce); rb.AddTorque(f.torque); rb.AddRelativeTorque(f.relativeTorque);
			}
			var bodies = Object.FindObjectsOfType<Rigidbody>();
			foreach (var b in bodies) b.Begin(dt);
			var joints = Object.FindObjectsOfType<Joint>().Where(j => j.Prepare()).ToList();
			for (int it = 0; it < 10; it++) foreach (var j in joints) j.Solve(dt);
			foreach (var j in joints) j.Finish(dt);
			foreach (var b in bodies) b.Integrate(dt);
			Contacts(joints);
		}

		static void Contacts(List<Joint> joints)
		{
			var ignore = new HashSet<(Rigidbody, Rigidbody)>();
			foreach (var j in joints)
				if (!j.enableCollision && j.connectedBody != null) { ignore.Add((j.body, j.connectedBody)); ignore.Add((j.connectedBody, j.body)); }
			var cs = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).Select(c => (c, b: c.bounds, rb: c.attachedRigidbody)).OrderBy(e => e.b.min.x).ToArray();
			var now = new Dictionary<(Collider, Collider), bool>(new PairEq());
			var solid = new List<(Collider, Rigidbody, Collider, Rigidbody, Vector3, float, Vector3, string)>();
			for (int i = 0; i < cs.Length; i++)
				for (int k = i + 1; k < cs.Length && cs[k].b.min.x <= cs[i].b.max.x + Margin; k++)
				{
					var (a, ba, ra) = cs[i];
					var (b, bb, rb) = cs[k];
					if (ra == null && rb == null || ra != null && (ra == rb || !ra.detectCollisions) || rb != null && !rb.detectCollisions) continue;
					bool trig = a.isTrigger || b.isTrigger;
					if (!trig && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
					if (ra != null && rb != null && ignore.Contains((ra, rb))) continue;
					Vector3 ov = Vector3.Min(ba.max, bb.max) - Vector3.Max(ba.min, bb.min);
					float m = trig ? 0 : -Margin;
					if (ov.x <= m || ov.y <= m || ov.z <= m || !Overlap(a, b, m, out var n, out float depth, out var point)) continue;
					string phase = touching.ContainsKey((a, b)) ? "Stay" : "Enter";
					now[(a, b)] = trig;
					if (trig) { Send(a, "OnTrigger" + phase, b); Send(b, "OnTrigger" + phase, a); }
					else solid.Add((a, ra, b, rb, n, depth, point, "OnCollision" + phase));
				}
			// Contacts with immovable colliders first: a body that one holds is immovable itself when pushed towards it, so a
			// body pressed between a moving one and a fixed one passes the push on (a fender between hull and dock).
			var held = new Dictionary<Rigidbody, List<Vector3>>();
			foreach (var (a, ra, b, rb, n, depth, point, msg) in solid.OrderBy(e => Inv(e.Item2, e.Item5) > 0 && Inv(e.Item4, e.Item5) > 0 ? 1 : 0))
				Resolve(a, ra, b, rb, n, depth, point, msg, held);
			var live = new HashSet<Collider>(cs.Select(e => e.c));
			foreach (var kv in touching)
			{
				var (a, b) = kv.Key;
				if (now.ContainsKey(kv.Key) || !live.Contains(a) || !live.Contains(b)) continue;
				if (kv.Value) { Send(a, "OnTriggerExit", b); Send(b, "OnTriggerExit", a); }
				else
				{
					Vector3 rv = Vel(b.attachedRigidbody) - Vel(a.attachedRigidbody);
					Send(a, "OnCollisionExit", new Collision(b, rv, Vector3.zero, new ContactPoint[0]));
					Send(b, "OnCollisionExit", new Collision(a, -rv, Vector3.zero, new ContactPoint[0]));
				}
			}
			touching = now;
		}

		static Vector3 Vel(Rigidbody r) => r != null ? r.Vel : Vector3.zero;
		// Along a direction that lies mostly in the world axes that the body's constraints freeze it cannot be pushed.
		static float Inv(Rigidbody r, Vector3 n)
		{
			if (r == null) return 0;
			int c = (int)r.constraints >> 1;
			return new Vector3((c & 1) != 0 ? 0 : n.x, (c & 2) != 0 ? 0 : n.y, (c & 4) != 0 ? 0 : n.z).sqrMagnitude > 0.5f ? r.InvMass : 0;
		}

		// The two boxes as they are turned, tested on the face axes of both: false where one axis separates them by more than -m;
		// else n, from b towards a, is the axis of least overlap, depth that overlap and point the centre of the part the two
		// share in the frame of that axis.
		static bool Overlap(Collider a, Collider b, float m, out Vector3 n, out float depth, out Vector3 point)
		{
			Vector3[] ha = a.Frame(out var ca, out var ta), hb = b.Frame(out var cb, out var tb);
			// How far a collider reaches from its centre along l: a sphere by its radius, the others by their box.
			float R(Collider c, Vector3[] hs, Vector3 l) => c is SphereCollider ? hs[0].x : hs.Sum(h => Math.Abs(Vector3.Dot(h, l)));
			n = point = Vector3.zero; depth = float.PositiveInfinity;
			Quaternion frame = ta;
			foreach (var t in new[] { ta, tb })
				for (int i = 0; i < 3; i++)
				{
					Vector3 e = Vector3.zero; e[i] = 1;
					Vector3 l = t * e;
					float dl = Vector3.Dot(ca - cb, l), ov = R(a, ha, l) + R(b, hb, l) - Math.Abs(dl);
					if (ov <= m) return false;
					if (ov < depth) { depth = ov; n = dl >= 0 ? l : -l; frame = t; }
				}
			for (int i = 0; i < 3; i++)
			{
				Vector3 e = Vector3.zero; e[i] = 1;
				Vector3 l = frame * e;
				float pa = Vector3.Dot(ca, l), pb = Vector3.Dot(cb, l), a0 = R(a, ha, l), b0 = R(b, hb, l);
				point += l * ((Math.Max(pa - a0, pb - b0) + Math.Min(pa + a0, pb + b0)) / 2);
			}
			return true;
		}

		// Pushes the dynamic body (or both, by inverse mass) out along n, the axis of least overlap, and removes the approaching velocity.
		// held: for each body pushed by an immovable one, the directions it was pushed in.
		static void Resolve(Collider a, Rigidbody ra, Collider b, Rigidbody rb, Vector3 n, float depth, Vector3 point, string msg, Dictionary<Rigidbody, List<Vector3>> held)
		{
			float ia = Inv(ra, n), ib = Inv(rb, n);
			bool ha = ra != null && held.TryGetValue(ra, out var la) && la.Exists(d => Vector3.Dot(d, n) < -0.5f);
			bool hb = rb != null && held.TryGetValue(rb, out var lb) && lb.Exists(d => Vector3.Dot(d, n) > 0.5f);
			if (ia == 0 || ib == 0) { if (ia > 0) Hold(held, ra, n); if (ib > 0) Hold(held, rb, -n); }
			else if (ha != hb) { if (ha) ia = 0; else ib = 0; }
			float sum = ia + ib;
			Vector3 va = Vel(ra), vb = Vel(rb), rel = va - vb, J = Vector3.zero;
			if (depth > 0) { if (ia > 0) ra.Shift(n * (depth * ia / sum)); if (ib > 0) rb.Shift(-n * (depth * ib / sum)); }
			float vn = Vector3.Dot(rel, n);
			if (vn < 0)
			{
				// Bounciness combines by maximum and friction by average, and no combine setting
				// is read. In Unity both default to average and can be changed per material.
				float e = Math.Max(a.material != null ? a.material.bounciness : 0, b.material != null ? b.material.bounciness : 0);
				float mu = ((a.material != null ? a.material.dynamicFriction : 0.6f) + (b.material != null ? b.material.dynamicFriction : 0.6f)) / 2;
				float jn = -(1 + e) * vn / sum;
				Vector3 vt = rel - n * vn;
				J = n * jn - vt.normalized * Math.Min(mu * jn, vt.magnitude / sum);
				if (ia > 0) ra.Impulse(J, ra.worldCenterOfMass, 1);
				if (ib > 0) rb.Impulse(-J, rb.worldCenterOfMass, 1);
			}
			// Each message carries exactly one contact point, the centre of the overlap, whereas
			// Unity can report several points for a touching pair.
			Send(a, msg, new Collision(b, -rel, J, new[] { new ContactPoint { point = point, normal = n, thisCollider = a, otherCollider = b, separation = -depth } }));
			Send(b, msg, new Collision(a, rel, -J, new[] { new ContactPoint { point = point, normal = -n, thisCollider = b, otherCollider = a, separation = -depth } }));
		}

		static void Hold(Dictionary<Rigidbody, List<Vector3>> held, Rigidbody r, Vector3 d)
		{
			if (!held.TryGetValue(r, out var l)) held[r] = l = new List<Vector3>();
			l.Add(d);
		}

		static void Send(Collider to, string msg, object arg)
		{
			if (to == null) return;
			to.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
			var rb = to.attachedRigidbody;
			if (rb != null && rb.gameObject != to.gameObject) rb.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
