// Stand-in for UnityEngine rendering and audio (CoreModule, AudioModule, ParticleSystemModule, TerrainModule,
// TextRenderingModule, ImageConversionModule): cameras project over Screen.width/height with a plain perspective or
// orthographic projection; nothing is drawn or heard, objects keep the values the game sets and reads back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Camera conversions come only from the transform, the field of view or orthographic size, and
	/// the pixel size of the target texture or screen, with no clipping to the near or far plane.
	/// </summary>
	public class Camera : Behaviour
	{
		public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, orthographicSize = 5;
		public bool orthographic;
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				foreach (var c in FindObjectsOfType<Camera>())
					if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public float aspect => pixelWidth / (float)pixelHeight;

		/// <summary>
		/// Render does nothing in this stub, so a target texture never receives an image.
		/// </summary>
		public void Render() { }

		// viewport (0..1, 0..1, distance along forward) <-> camera-local offset
		Vector3 ViewToLocal(Vector3 v)
		{
			float hh = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * v.z;
			return new Vector3((v.x * 2 - 1) * hh * aspect, (v.y * 2 - 1) * hh, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position) => transform.position + transform.TransformDirection(ViewToLocal(position));
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = transform.InverseTransformDirection(position - transform.position);
			float hh = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * l.z;
			return new Vector3((l.x / (hh * aspect) + 1) * 0.5f, (l.y / hh + 1) * 0.5f, l.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 o = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 d = orthographic ? transform.forward : ViewportToWorldPoint(new Vector3(position.x, position.y, 1)) - transform.position;
			return new Ray(o, d);
		}

		public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, 0));
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] mats = new Material[0];
		public Material[] materials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
	}

	public class MeshRenderer : Renderer { }

	public class Shader : Object { }

	public class Material : Object
	{
		Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
	}

	public class Texture : Object
	{
		int w, h;
		public virtual int width { get => w; set => w = value; }
		public virtual int height { get => h; set => h = value; }
	}

	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public class Texture2D : Texture
	{
		Texture2D() { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
		/// <summary>
		/// Apply and ReadPixels do nothing here, unlike Unity, where ReadPixels copies from the
		/// active render target and Apply uploads the pixels. A texture in this stub holds no pixel
		/// data.
		/// </summary>
		public void Apply() { }
		public void ReadPixels(Rect source, int destX, int destY) { }
	}

	public static class ImageConversion
	{
		// Reads a PNG's size from its IHDR chunk; anything else is not decoded (returns false).
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			int Be(int o) => data[o] << 24 | data[o + 1] << 16 | data[o + 2] << 8 | data[o + 3];
			tex.width = Be(16);
			tex.height = Be(20);
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		static RenderTexture() => StandIn.Loop.Resetting += () => active = null;
		public static RenderTexture active { get; set; }
	}

	public class Mesh : Object
	{
		internal Component owner;
		List<int[]> subs = new List<int[]> { new int[0] };
		Vector3[] normalsA = new Vector3[0];
		/// <summary>
		/// vertices, uv and uv2 hand out the stored array itself, unlike Unity, which returns a
		/// copy, so editing the returned array changes this mesh directly.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Vector3[] normals { get => (Vector3[])normalsA.Clone(); set => normalsA = (Vector3[])value.Clone(); }
		public int[] triangles { get => GetTriangles(0); set => subs = new List<int[]> { (int[])value.Clone() }; }
		public int subMeshCount { get => subs.Count; set { while (subs.Count < value) subs.Add(new int[0]); subs.RemoveRange(value, subs.Count - value); } }
		public int[] GetTriangles(int submesh) => (int[])subs[submesh].Clone();
		public void SetTriangles(int[] triangles, int submesh) => subs[submesh] = (int[])triangles.Clone();

		internal Mesh Copy()
		{
			var m = new Mesh { name = name, vertices = (Vector3[])vertices.Clone(), uv = (Vector2[])uv.Clone(), uv2 = (Vector2[])uv2.Clone(), normalsA = (Vector3[])normalsA.Clone() };
			m.subs = subs.ConvertAll(s => (int[])s.Clone());
			return m;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		// As in Unity, reading mesh gives this filter its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || sharedMesh.owner != this) { sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy(); sharedMesh.owner = this; }
				return sharedMesh;
			}
			set => sharedMesh = value;
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] points = { Vector3.zero, new Vector3(0, 0, 1) };
		public Color startColor = Color.white, endColor = Color.white;
		public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
		public Vector3 GetPosition(int index) => points[index];
		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= points.Length) Debug.LogError("LineRenderer.SetPosition index out of bounds!");
			else points[index] = position;
		}
	}

	public class ParticleSystem : Component
	{
		MinMaxGradient startColor = Color.white;
		MinMaxCurve startSpeed = 5, rateOverTime = 10;
		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);

		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
			public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
		}

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant) { this.constant = constant; }
			public float constant { get; set; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) { this.color = color; }
			public Color color { get; set; }
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}
	}

	public class Light : Behaviour { }

	public class Terrain : Behaviour
	{
		public float treeDistance = 5000, basemapDistance = 1000;
	}

	public static class QualitySettings
	{
		static int level = 3;
		static QualitySettings() => StandIn.Loop.Resetting += () => level = 3;
		public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		public static int GetQualityLevel() => level;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, 5);
	}

	public static class RenderSettings
	{
		static RenderSettings() => StandIn.Loop.Resetting += () => { fogStartDistance = 0; fogEndDistance = 300; };
		public static float fogStartDistance { get; set; } = 0;
		public static float fogEndDistance { get; set; } = 300;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class AudioClip : Object
	{
		AudioClip() { }
		public int samples { get; private set; } = 44100;
		public int frequency { get; private set; } = 44100;
		public float length => samples / (float)frequency;
		/// <summary>
		/// The channels and stream arguments are ignored, and the clip holds no sample data.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, spatialBlend, dopplerLevel = 1, minDistance = 1, maxDistance = 500;
		public bool spatialize, loop;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		bool playing;
		float t0, at, p = 1; // play position t0 at game time `at`; it moves with Time.time * pitch

		/// <summary>
		/// The play position follows Time.time multiplied by pitch rather than an audio clock, so
		/// it speeds up, slows down or stops with Time.timeScale, unlike Unity's audio.
		/// </summary>
		float Now()
		{
			if (!playing) return t0;
			float len = clip != null ? clip.length : 0, t = t0 + (Time.time - at) * p;
			if (t >= 0 && t < len) return t;
			if (loop && len > 0) return (t % len + len) % len;
			playing = false;
			return t0 = 0;
		}

		void Anchor(float t) { t0 = t; at = Time.time; }
		public bool isPlaying { get { Now(); return playing; } }
		public float time { get => Now(); set => Anchor(Mathf.Clamp(value, 0, clip != null ? clip.length : 0)); }
		public float pitch { get => p; set { Anchor(Now()); p = value; } }
		public void Play() { if (clip == null) return; playing = true; Anchor(0); }
		public void Stop() { playing = false; Anchor(0); }
	}
}
