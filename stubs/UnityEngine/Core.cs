// Stand-in for UnityEngine core (UnityEngine.CoreModule, InputLegacyModule): the object model (Object, GameObject,
// Component, Behaviour, MonoBehaviour, Transform, RectTransform), engine messages, coroutines and Invoke, the frame loop,
// Time, Resources, Application, Debug, Input, Screen, SceneManager, attributes and enums; plus the stand-in-only API in
// namespace UnityEngine.StandIn (Loop, Prefabs, InputFeed, App, LogCapture) that host/ and tests call.
// Notes on the stand-in:
// - Time advances only through Loop.Step() (one frame of Loop.FrameTime seconds, scaled by Time.timeScale for game time);
//   realtimeSinceStartup is the unscaled loop time.
// - Messages (Awake, OnEnable, Start, Update, ...) go to MonoBehaviours only, found by reflection (private too).
// - Between Loop.BeginLoad() and Loop.EndLoad() no Awake/OnEnable runs, so host/ can set inspector fields first (like
//   a scene load). A registered prefab template (Prefabs.Register) is an asset: not in the scene, its scripts never run.
// - Object.Instantiate copies every instance field except delegates and [NonSerialized] ones; arrays, List<T> and the
//   game's [Serializable] classes are copied deeply, references into the copied hierarchy point at the copy.
// - Input: InputFeed.Touches / KeysDown / GyroAttitude are read as they are. After each frame the loop drops touches in
//   phase Ended or Canceled, turns Began and Moved into Stationary, and clears KeysDown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		readonly int id = ++lastId;
		internal string nm = "";
		internal bool dead;

		public HideFlags hideFlags { get; set; }
		public string name
		{
			get { return this is Component c && (object)c.go != null ? c.go.nm : nm; }
			set { if (this is Component c && (object)c.go != null) c.go.nm = value; else nm = value; }
		}
		public override int GetHashCode() => id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && dead;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		internal static bool Gone(Object o) => (object)o == null || o.dead;
		public static implicit operator bool(Object exists) => !Gone(exists);
		public static bool operator ==(Object x, Object y) => Gone(x) || Gone(y) ? Gone(x) && Gone(y) : ReferenceEquals(x, y);
		public static bool operator !=(Object x, Object y) => !(x == y);

		public static void Destroy(Object obj, float t = 0) => Loop.Destroy(obj, t);
		public static void DestroyImmediate(Object obj) => Loop.Kill(obj);
		public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false, default, default);

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var r = new List<T>();
			foreach (var g in Loop.objects)
			{
				if (!g.activeInHierarchy) continue;
				if (g is T x) r.Add(x);
				foreach (var c in g.comps) if (c is T y) r.Add(y);
			}
			return r.ToArray();
		}
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal Transform tr;
		internal bool self = true, asset;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			nm = name;
			tr = new Transform();
			Attach(tr);
			Loop.objects.Add(this);
		}

		public Transform transform => tr;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf => self;
		public bool activeInHierarchy => self && ((object)tr.par == null ? !asset : tr.par.go.activeInHierarchy);
		internal bool Chain => self && ((object)tr.par == null || tr.par.go.Chain);

		static readonly HashSet<GameObject> switching = new HashSet<GameObject>();
		public void SetActive(bool value)
		{
			if (self == value) return;
			// As in Unity, an object cannot be switched again while its own switch is still running.
			if (switching.Contains(this)) { Debug.LogError("GameObject is already being activated or deactivated."); return; }
			bool was = activeInHierarchy;
			self = value;
			switching.Add(this);
			try { if (was != activeInHierarchy) Loop.Activation(this, !was); }
			finally { switching.Remove(this); }
		}

		public static GameObject Find(string name)
		{
			bool rootOnly = name.StartsWith("/");
			var p = rootOnly ? name.Substring(1) : name;
			int i = p.IndexOf('/');
			var first = i < 0 ? p : p.Substring(0, i);
			foreach (var g in Loop.objects)
			{
				if (g.nm != first || !g.activeInHierarchy || rootOnly && (object)g.tr.par != null) continue;
				if (i < 0) return g;
				var t = g.tr.Find(p.Substring(i + 1));
				if (t && t.go.activeInHierarchy) return t.go;
			}
			return null;
		}

		internal void Attach(Component c)
		{
			c.go = this;
			comps.Add(c);
		}
		internal void ToRect()
		{
			var o = tr;
			var r = new RectTransform { lp = o.lp, lr = o.lr, ls = o.ls, par = o.par, go = this };
			r.kids.AddRange(o.kids);
			foreach (var k in r.kids) k.par = r;
			if ((object)o.par != null) o.par.kids[o.par.kids.IndexOf(o)] = r;
			comps[comps.IndexOf(o)] = r;
			tr = r;
			o.dead = true;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType)
		{
			if (typeof(RectTransform).IsAssignableFrom(componentType)) { if (!(tr is RectTransform)) ToRect(); return tr; }
			if (typeof(Transform).IsAssignableFrom(componentType)) return tr;
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (activeInHierarchy) Loop.Wake(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in comps) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>()
		{
			foreach (var c in comps) if (c is T x) return x;
			return default;
		}
		public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
		internal List<GameObject> Walk(bool inactive)
		{
			var l = new List<GameObject>();
			// The object itself is always searched; its children only while active (as Unity documents).
			if (inactive || Chain) Walk(inactive, l); else l.Add(this);
			return l;
		}
		void Walk(bool inactive, List<GameObject> l)
		{
			l.Add(this);
			foreach (var k in tr.kids) if (inactive || k.go.self) k.go.Walk(inactive, l);
		}
		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			foreach (var g in Walk(includeInactive)) foreach (var c in g.comps) if (c is T x) return x;
			return default;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Walk(includeInactive).SelectMany(g => g.comps.OfType<T>()).ToArray();
		public T GetComponentInParent<T>()
		{
			for (var t = tr; (object)t != null; t = t.par)
				if (t.go.Chain) foreach (var c in t.go.comps) if (c is T x) return x;
			return default;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool got = false;
			if (activeInHierarchy)
				foreach (var c in comps.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.dead) continue;
					var f = Loop.Find(c.GetType(), methodName, value != null);
					if (f != null) { got = true; Loop.Call(mb, f, value); }
				}
			if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (var g in Walk(false)) g.SendMessage(methodName, value, options);
		}
	}

	public class MissingReferenceException : Exception { public MissingReferenceException(string m) : base(m) { } }

	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, live, started;

		// As in Unity, a destroyed component's game object, transform and state can no longer be read.
		public GameObject gameObject => Alive().go;
		public Transform transform => Alive().go?.tr;
		internal Component Alive() => dead ? throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.") : this;
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		internal bool en = true;
		public bool enabled
		{
			get { return en; }
			set
			{
				if (en == value) return;
				en = value;
				if (this is MonoBehaviour mb && (object)go != null && go.activeInHierarchy) { if (value) Loop.Wake(mb); else Loop.Sleep(mb, false); }
			}
		}
		public bool isActiveAndEnabled => Alive() != null && en && (object)go != null && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Loop.StartRoutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName)
		{
			var f = Loop.Find(GetType(), methodName, false);
			if (f == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Loop.StartRoutine(this, f.M.Invoke(this, null) as IEnumerator, methodName);
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopCoroutine(string methodName) => Loop.StopRoutines(this, methodName);
		public void StopAllCoroutines() => Loop.StopRoutines(this, null);
		public void Invoke(string methodName, float time) => Loop.AddInvoke(this, methodName, time, -1);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Loop.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => Loop.CancelInvokes(this, null);
		public void CancelInvoke(string methodName) => Loop.CancelInvokes(this, methodName);
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 lp;
		internal Quaternion lr = Quaternion.identity;
		internal Vector3 ls = Vector3.one;
		internal Transform par;
		internal readonly List<Transform> kids = new List<Transform>();
		internal Transform() { }

		public Transform parent { get { return par; } set { SetParent(value, true); } }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (!p) p = null;
			if (ReferenceEquals(p, par)) return;
			for (var a = p; (object)a != null; a = a.par) if (ReferenceEquals(a, this)) return;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			bool was = go.activeInHierarchy;
			par?.kids.Remove(this);
			par = p;
			p?.kids.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				ls = Div(ws, p == null ? Vector3.one : p.lossyScale);
			}
			if (was != go.activeInHierarchy) Loop.Activation(go, !was);
		}
		public int childCount => kids.Count;
		public Transform GetChild(int index) => kids[index];
		public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
				if ((t = t.kids.Find(k => k.go.nm == part)) == null) return null;
			return t;
		}

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return (object)par == null ? lp : par.TransformPoint(lp); }
			set { lp = (object)par == null ? value : par.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return (object)par == null ? lr : par.rotation * lr; }
			set { lr = (object)par == null ? value : Quaternion.Inverse(par.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale => (object)par == null ? ls : Vector3.Scale(par.lossyScale, ls);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 position)
		{
			var v = lp + lr * Vector3.Scale(ls, position);
			return (object)par == null ? v : par.TransformPoint(v);
		}
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 position)
		{
			if ((object)par != null) position = par.InverseTransformPoint(position);
			return Div(Quaternion.Inverse(lr) * (position - lp), ls);
		}
		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
		public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
		public Vector3 InverseTransformVector(Vector3 vector)
		{
			if ((object)par != null) vector = par.InverseTransformVector(vector);
			return Div(Quaternion.Inverse(lr) * vector, ls);
		}
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var d = worldPosition - position;
			if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
		}
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
	}

	// Anchors are taken as centred in the parent: anchoredPosition is localPosition's x and y.
	public sealed class RectTransform : Transform
	{
		internal RectTransform() { }
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition { get { return new Vector2(lp.x, lp.y); } set { lp = new Vector3(value.x, value.y, lp.z); } }
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			float x0 = -pivot.x * sizeDelta.x, y0 = -pivot.y * sizeDelta.y, x1 = x0 + sizeDelta.x, y1 = y0 + sizeDelta.y;
			fourCornersArray[0] = TransformPoint(new Vector3(x0, y0, 0));
			fourCornersArray[1] = TransformPoint(new Vector3(x0, y1, 0));
			fourCornersArray[2] = TransformPoint(new Vector3(x1, y1, 0));
			fourCornersArray[3] = TransformPoint(new Vector3(x1, y0, 0));
		}
	}

	// Deep copy for Object.Instantiate.
	static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static T Clone<T>(T original, Transform parent, bool placed, Vector3 pos, Quaternion rot) where T : Object
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var src = original as GameObject ?? (original as Component)?.go;
			if (src == null)
			{
				var o = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, o, map);
				o.nm = original.nm + "(Clone)";
				return (T)o;
			}
			var pairs = new List<(Component, Component)>();
			var g = CopyTree(src, map, pairs);
			foreach (var (s, d) in pairs) CopyFields(s, d, map);
			g.nm += "(Clone)";
			var t = g.tr;
			if (parent) { t.par = parent; parent.kids.Add(t); }
			if (placed) { t.position = pos; t.rotation = rot; }
			else if (!parent) { t.lp = src.tr.position; t.lr = src.tr.rotation; }
			if (g.activeInHierarchy) Loop.Activation(g, true);
			return original is GameObject ? (T)(Object)g : (T)map[original];
		}

		static GameObject CopyTree(GameObject s, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var g = new GameObject(s.nm) { self = s.self, tag = s.tag, layer = s.layer, hideFlags = s.hideFlags };
			if (s.tr is RectTransform) g.ToRect();
			g.tr.lp = s.tr.lp; g.tr.lr = s.tr.lr; g.tr.ls = s.tr.ls;
			map[s] = g;
			map[s.tr] = g.tr;
			pairs.Add((s.tr, g.tr));
			foreach (var c in s.comps)
			{
				if (c is Transform) continue;
				var d = (Component)Activator.CreateInstance(c.GetType(), true);
				g.Attach(d);
				map[c] = d;
				pairs.Add((c, d));
			}
			foreach (var k in s.tr.kids)
			{
				var kg = CopyTree(k.go, map, pairs);
				kg.tr.par = g.tr;
				g.tr.kids.Add(kg.tr);
			}
			return g;
		}

		static FieldInfo[] Fields(Type t)
		{
			if (fieldCache.TryGetValue(t, out var r)) return r;
			var l = new List<FieldInfo>();
			for (var b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(Component) && b != typeof(Transform); b = b.BaseType)
				foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) l.Add(f);
			return fieldCache[t] = l.ToArray();
		}

		static void CopyFields(object s, object d, Dictionary<object, object> map)
		{
			foreach (var f in Fields(s.GetType())) f.SetValue(d, Value(f.GetValue(s), map));
		}

		static object Value(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string || v is Delegate) return v;
			if (map.TryGetValue(v, out var m)) return m;
			var t = v.GetType();
			if (v is Object || t.IsValueType) return v;
			if (v is Array a)
			{
				var n = (Array)a.Clone();
				map[v] = n;
				if (!t.GetElementType().IsValueType && a.Rank == 1) for (int i = 0; i < n.Length; i++) n.SetValue(Value(a.GetValue(i), map), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var n = (IList)Activator.CreateInstance(t);
				map[v] = n;
				foreach (var e in (IList)v) n.Add(Value(e, map));
				return n;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
			{
				var n = memberwise.Invoke(v, null);
				map[v] = n;
				CopyFields(v, n, map);
				return n;
			}
			return v;
		}
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string name;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object wait;
		internal double until;
		internal int frame;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float s;
		public WaitForSeconds(float seconds) { s = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// In this stub every operation counts as done at once, unlike Unity, where isDone turns
		/// true only when the operation finishes; a coroutine waiting on one resumes after the next
		/// frame's Update.
		/// </summary>
		public virtual bool isDone => true;
	}
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly double until;
		public WaitForSecondsRealtime(float time) { until = Time.ut + time; }
		public override bool keepWaiting => Time.ut + Loop.Eps < until;
	}

	public static class Time
	{
		internal static double t, ut, ft;
		internal static float dt, udt, fdt = 0.02f, scale = 1;
		internal static bool inFixed;
		public static float time => (float)(inFixed ? ft : t);
		public static float deltaTime => inFixed ? fdt : dt;
		public static float fixedDeltaTime { get { return fdt; } set { fdt = value; } }
		public static float timeScale { get { return scale; } set { scale = value; } }
		public static float realtimeSinceStartup => (float)ut;
		public static float unscaledDeltaTime => udt;
		public static int frameCount { get; internal set; }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		public static T Load<T>(string path) where T : Object
		{
			if (typeof(T) == typeof(GameObject))
			{
				if (Prefabs.map.TryGetValue(path, out var p)) return (T)(Object)p;
				// An unregistered path gives a new blank object, registered for that path, along
				// with a warning; Unity's Resources.Load returns null when nothing is found.
				Debug.LogWarning("Resources.Load: no prefab registered for '" + path + "', using a blank object");
				var g = new GameObject(Path.GetFileName(path));
				Prefabs.Register(path, g);
				return (T)(Object)g;
			}
			string key = typeof(T).FullName + ":" + path;
			if (cache.TryGetValue(key, out var o)) return (T)o;
			// A text asset comes from a .json or .txt file in the Resources folder under the
			// program's base directory. Any other type not supplied through Prefabs.Asset becomes
			// a new blank object of that type, cached per path, whereas Unity returns null for a
			// missing asset.
			if (typeof(T) == typeof(TextAsset))
			{
				var file = new[] { ".json", ".txt" }.Select(e => Path.Combine(AppContext.BaseDirectory, "Resources", path + e)).FirstOrDefault(File.Exists);
				if (file == null) return null;
				o = new TextAsset { text = File.ReadAllText(file) };
			}
			else o = (Object)Activator.CreateInstance(typeof(T), true);
			o.nm = Path.GetFileName(path);
			return (T)(cache[key] = o);
		}
	}

	public static class Application
	{
		public static string persistentDataPath => App.PersistentDataPath;
		public static RuntimePlatform platform => App.Platform;
		public static SystemLanguage systemLanguage => App.Language;
		/// <summary>
		/// Always "1.0" in this stub, unlike Unity, which returns the version set for the build.
		/// </summary>
		public static string version => "1.0";
		/// <summary>
		/// Only logs the address, unlike Unity, which opens it.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
		/// <summary>
		/// Only logs and sets App.QuitRequested, unlike Unity, which ends the player.
		/// </summary>
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			App.QuitRequested = true;
		}
		/// <summary>
		/// Does nothing in this stub, unlike Unity, where it sets how much stack trace each log
		/// type prints.
		/// </summary>
		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
	}

	public static class Debug
	{
		public static void Log(object message) => LogCapture.Emit(LogType.Log, message);
		public static void LogWarning(object message) => LogCapture.Emit(LogType.Warning, message);
		public static void LogError(object message) => LogCapture.Emit(LogType.Error, message);
	}

	public static class Input
	{
		internal static Gyroscope g = new Gyroscope();
		public static Gyroscope gyro => g;
		public static int touchCount => InputFeed.Touches.Count;
		public static Touch GetTouch(int index) => InputFeed.Touches[index];
		public static bool GetKeyDown(KeyCode key) => InputFeed.KeysDown.Contains(key);
	}
	public class Gyroscope
	{
		internal Gyroscope() { }
		public Quaternion attitude => InputFeed.GyroAttitude;
		public bool enabled { get; set; }
	}
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Escape = 27 }

	public static class Screen
	{
		public static int width => App.ScreenWidth;
		public static int height => App.ScreenHeight;
		public static float dpi => App.ScreenDpi;
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public abstract class PropertyAttribute : Attribute { }
	public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
	public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	public sealed class ExecuteInEditMode : Attribute { }

	public enum HideFlags { None = 0, DontSave = 52 }
	public enum Space { World = 0, Self = 1 }
	public enum LogType { Error, Warning, Log }
	public enum StackTraceLogType { None }
	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, LinuxPlayer = 13 }
	public enum SystemLanguage { English = 10 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public GameObject[] GetRootGameObjects() => Loop.objects.Where(g => (object)g.tr.par == null && !g.asset).ToArray();
	}
	public static class SceneManager
	{
		public static Scene GetActiveScene() => new Scene();
	}
}

namespace UnityEngine.StandIn
{
	public static class Loop
	{
		// A frame's length in unscaled seconds.
		public static float FrameTime = 0.02f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> live = new List<MonoBehaviour>(), starting = new List<MonoBehaviour>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<Inv> invokes = new List<Inv>();
		static readonly List<(Object o, double at)> doomed = new List<(Object, double)>();
		static readonly Dictionary<(Type, string, bool), Fn> fns = new Dictionary<(Type, string, bool), Fn>();
		internal static bool loading;
		internal const double Eps = 1e-5;
		static double acc;
		// Other stand-in files may hook here to drop their own state on Reset().
		internal static event Action Resetting;

		internal sealed class Fn { public MethodInfo M; public bool Arg; }
		sealed class Inv { public MonoBehaviour mb; public string name; public double at; public float rep; public int frame; public bool off; }

		// While loading, added or activated components get no Awake/OnEnable; EndLoad sends them to every active object
		// in creation order (as a scene load does), so host/ can set inspector fields before the scripts wake.
		public static void BeginLoad() => loading = true;
		public static void EndLoad()
		{
			loading = false;
			foreach (var g in objects.ToArray()) if ((object)g.tr.par == null && g.activeInHierarchy) Activation(g, true);
		}

		public static void Step()
		{
			Time.frameCount++;
			Time.udt = FrameTime;
			Time.ut += FrameTime;
			Time.dt = FrameTime * Time.scale;
			Time.t += Time.dt;
			RunStarts();
			acc += Time.dt;
			while (Time.fdt > 0 && acc + 1e-7 >= Time.fdt)
			{
				acc -= Time.fdt;
				Time.ft += Time.fdt;
				Time.inFixed = true;
				try
				{
					Each("FixedUpdate");
					Physics.Simulate(Time.fdt);
					Routines(3);
				}
				finally { Time.inFixed = false; }
			}
			RunStarts();
			Each("Update");
			Routines(0);
			RunInvokes();
			Each("LateUpdate");
			Routines(2);
			while (true)
			{
				var due = doomed.Where(d => d.at <= Time.t + Eps).ToList();
				if (due.Count == 0) break;
				doomed.RemoveAll(d => d.at <= Time.t + Eps);
				foreach (var d in due) Kill(d.o);
			}
			InputFeed.EndFrame();
		}

		// Steps whole frames until `seconds` of unscaled time have passed (or Application.Quit was called).
		public static void Run(float seconds)
		{
			int n = (int)Math.Ceiling(seconds / FrameTime - 1e-6);
			for (int i = 0; i < n && !App.QuitRequested; i++) Step();
		}

		// Sends a message (e.g. "OnApplicationPause", true or "OnApplicationQuit") to every active object.
		public static void Broadcast(string methodName, object value = null)
		{
			foreach (var g in objects.ToArray()) if (!g.dead) g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		// Destroys every object (scene objects with OnDisable/OnDestroy) and resets time, input, prefabs and caches.
		public static void Reset()
		{
			loading = false;
			foreach (var g in objects.ToArray()) if (!g.dead && (object)g.tr.par == null && !g.asset) Kill(g);
			foreach (var g in objects) { g.dead = true; foreach (var c in g.comps) c.dead = true; }
			objects.Clear(); live.Clear(); starting.Clear(); routines.Clear(); invokes.Clear(); doomed.Clear();
			Prefabs.map.Clear();
			Resources.cache.Clear();
			Time.t = Time.ut = Time.ft = acc = 0;
			Time.dt = Time.udt = 0;
			Time.fdt = 0.02f;
			Time.scale = 1;
			Time.frameCount = 0;
			FrameTime = 0.02f;
			InputFeed.Touches.Clear();
			InputFeed.KeysDown.Clear();
			InputFeed.GyroAttitude = Quaternion.identity;
			Input.g = new Gyroscope();
			App.ResetSettings();
			Resetting?.Invoke();
		}

		internal static Fn Find(Type t, string name, bool withArg)
		{
			if (fns.TryGetValue((t, name, withArg), out var f)) return f;
			MethodInfo zero = null, one = null;
			for (var b = t; b != null && b != typeof(MonoBehaviour); b = b.BaseType)
				foreach (var m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == 0 && zero == null) zero = m;
					if (n == 1 && one == null) one = m;
				}
			var pick = withArg ? one ?? zero : zero;
			return fns[(t, name, withArg)] = pick == null ? null : new Fn { M = pick, Arg = pick == one };
		}

		internal static void Call(MonoBehaviour mb, Fn f, object arg)
		{
			try
			{
				var r = f.M.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, f.Arg ? new[] { arg } : null, null);
				if (r is IEnumerator e) StartRoutine(mb, e, null);
			}
			catch (Exception x) { Debug.LogError(x); }
		}
		static void Call(MonoBehaviour mb, string name)
		{
			var f = Find(mb.GetType(), name, false);
			if (f != null) Call(mb, f, null);
		}
		static void Each(string name)
		{
			foreach (var mb in live.ToArray())
			{
				if (!mb.live || !mb.started) continue;
				var f = Find(mb.GetType(), name, false);
				if (f != null) Call(mb, f, null);
			}
		}
		static void RunStarts()
		{
			while (starting.Count > 0)
			{
				var a = starting.ToArray();
				starting.Clear();
				foreach (var mb in a)
					if (mb.live && !mb.started) { mb.started = true; Call(mb, "Start"); }
			}
		}

		// Called when c's object is active in the hierarchy: Awake once, then OnEnable if enabled.
		internal static void Wake(Component c)
		{
			if (loading || !(c is MonoBehaviour mb) || mb.dead) return;
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (mb.en && !mb.live && !mb.dead && mb.go.activeInHierarchy)
			{
				mb.live = true;
				live.Add(mb);
				Call(mb, "OnEnable");
				if (!mb.started) starting.Add(mb);
			}
		}
		internal static void Sleep(MonoBehaviour mb, bool deactivated)
		{
			if (deactivated) StopRoutines(mb, null);
			if (!mb.live) return;
			mb.live = false;
			live.Remove(mb);
			Call(mb, "OnDisable");
		}
		// g's activeInHierarchy changed to `on`: wake or sleep its behaviours and those of its active children (the
		// children active when the switch began: one that a script switches off meanwhile still gets its OnDisable).
		internal static void Activation(GameObject g, bool on)
		{
			var kids = g.tr.kids.Where(k => k.go.self).ToArray();
			foreach (var c in g.comps.ToArray())
				if (on) { if (g.activeInHierarchy) Wake(c); }
				else if (c is MonoBehaviour mb) Sleep(mb, true);
			foreach (var k in kids) Activation(k.go, on);
		}

		internal static void Destroy(Object o, float t)
		{
			if (o) doomed.Add((o, Time.t + t));
		}
		internal static void Kill(Object o)
		{
			if (!o) return;
			switch (o)
			{
				case GameObject g:
					if (g.activeInHierarchy) Activation(g, false);
					g.tr.par?.kids.Remove(g.tr);
					g.tr.par = null;
					KillTree(g);
					objects.RemoveAll(x => x.dead);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not allowed.");
					break;
				case Component c:
					if (c is MonoBehaviour mb) Ending(mb);
					c.dead = true;
					c.go?.comps.Remove(c);
					break;
				default:
					o.dead = true;
					break;
			}
		}
		static void KillTree(GameObject g)
		{
			foreach (var c in g.comps.ToArray())
			{
				if (c is MonoBehaviour mb) Ending(mb);
				c.dead = true;
			}
			g.dead = true;
			foreach (var k in g.tr.kids.ToArray()) KillTree(k.go);
		}
		static void Ending(MonoBehaviour mb)
		{
			Sleep(mb, true);
			CancelInvokes(mb, null);
			if (mb.awoken) Call(mb, "OnDestroy");
		}

		internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator e, string name)
		{
			if (e == null) return null;
			if (!mb.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = mb, name = name };
			c.stack.Push(e);
			routines.Add(c);
			Advance(c);
			return c;
		}
		internal static void StopRoutines(MonoBehaviour mb, string name)
		{
			foreach (var c in routines) if (ReferenceEquals(c.owner, mb) && (name == null || c.name == name)) c.done = true;
		}
		static void Advance(Coroutine c)
		{
			c.frame = Time.frameCount;
			while (!c.done)
			{
				var e = c.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception x) { Debug.LogError(x); c.done = true; return; }
				if (!more)
				{
					c.stack.Pop();
					c.done = c.stack.Count == 0;
					continue;
				}
				var y = e.Current;
				if (y is CustomYieldInstruction cy) { if (!cy.keepWaiting) continue; }
				else if (y is IEnumerator sub) { c.stack.Push(sub); continue; }
				c.wait = y;
				if (y is WaitForSeconds w) c.until = Time.t + w.s;
				return;
			}
		}
		// phase: 0 after Update, 2 end of frame, 3 after a fixed step.
		static void Routines(int phase)
		{
			foreach (var c in routines.ToArray()) if (!c.done && Ready(c, phase)) Advance(c);
			routines.RemoveAll(c => c.done);
		}
		static bool Ready(Coroutine c, int phase)
		{
			if (c.wait is WaitForEndOfFrame) return phase == 2;
			if (c.wait is WaitForFixedUpdate) return phase == 3;
			if (phase != 0 || c.frame == Time.frameCount) return false;
			switch (c.wait)
			{
				case WaitForSeconds _: return Time.t + Eps >= c.until;
				case CustomYieldInstruction cy: return !cy.keepWaiting;
				case AsyncOperation op: return op.isDone;
				case Coroutine co: return co.done;
				default: return true;
			}
		}

		internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rep)
		{
			invokes.Add(new Inv { mb = mb, name = name, at = Time.t + time, rep = rep, frame = Time.frameCount });
		}
		internal static void CancelInvokes(MonoBehaviour mb, string name)
		{
			foreach (var i in invokes) if (ReferenceEquals(i.mb, mb) && (name == null || i.name == name)) i.off = true;
			invokes.RemoveAll(i => i.off);
		}
		static void RunInvokes()
		{
			foreach (var i in invokes.ToArray())
			{
				if (i.off || i.at > Time.t + Eps || i.frame == Time.frameCount) continue;
				if (i.rep > 0) i.at += i.rep; else i.off = true;
				if (i.mb.dead) { i.off = true; continue; }
				var f = Find(i.mb.GetType(), i.name, false);
				if (f == null) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.name + " couldn't be called.");
				else Call(i.mb, f, null);
			}
			invokes.RemoveAll(i => i.off);
		}
	}

	public static class Prefabs
	{
		internal static readonly Dictionary<string, GameObject> map = new Dictionary<string, GameObject>();
		// Makes `template` the asset that Resources.Load<GameObject>(path) returns: it leaves the scene (no Find, no
		// messages; its scripts never run), while its own activeSelf is kept for the copies. Register it before adding
		// its scripts, or build it inactive or between Loop.BeginLoad/EndLoad.
		public static void Register(string path, GameObject template)
		{
			template.transform.SetParent(null, true);
			bool was = template.activeInHierarchy;
			template.asset = true;
			if (was) Loop.Activation(template, false);
			map[path] = template;
		}
		// Makes `asset` (a clip, texture, material) what Resources.Load<T>(path) returns.
		public static void Asset<T>(string path, T asset) where T : Object => Resources.cache[typeof(T).FullName + ":" + path] = asset;
	}

	public static class InputFeed
	{
		public static readonly List<Touch> Touches = new List<Touch>();
		public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
		public static Quaternion GyroAttitude = Quaternion.identity;

		// Adds the touch or replaces the one with the same fingerId.
		public static void SetTouch(int fingerId, Vector2 position, TouchPhase phase)
		{
			var t = new Touch { fingerId = fingerId, position = position, phase = phase };
			int i = Touches.FindIndex(x => x.fingerId == fingerId);
			if (i < 0) Touches.Add(t); else Touches[i] = t;
		}
		internal static void EndFrame()
		{
			Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < Touches.Count; i++)
				if (Touches[i].phase != TouchPhase.Stationary) Touches[i] = new Touch { fingerId = Touches[i].fingerId, position = Touches[i].position, phase = TouchPhase.Stationary };
			KeysDown.Clear();
		}
	}

	public static class App
	{
		static string dataPath = Path.GetFullPath("data");
		// Application.persistentDataPath; created when read. Kept by Loop.Reset().
		public static string PersistentDataPath
		{
			get { Directory.CreateDirectory(dataPath); return dataPath; }
			set { dataPath = Path.GetFullPath(value); }
		}
		public static RuntimePlatform Platform;
		public static SystemLanguage Language;
		public static int ScreenWidth, ScreenHeight;
		public static float ScreenDpi;
		// Set by Application.Quit(); Loop.Run stops stepping while it is set.
		public static bool QuitRequested;
		static App() { ResetSettings(); }
		internal static void ResetSettings()
		{
			Platform = RuntimePlatform.LinuxPlayer;
			Language = SystemLanguage.English;
			ScreenWidth = 1280;
			ScreenHeight = 720;
			ScreenDpi = 96;
			QuitRequested = false;
		}
	}

	public static class LogCapture
	{
		public static event Action<LogType, string> Logged;
		// Whether Debug.Log* lines also go to the console.
		public static bool Echo = true;
		internal static void Emit(LogType type, object message)
		{
			string s = message?.ToString() ?? "Null";
			if (Echo) Console.WriteLine((type == LogType.Log ? "" : type == LogType.Warning ? "[warn] " : "[error] ") + s);
			Logged?.Invoke(type, s);
		}
	}
}
