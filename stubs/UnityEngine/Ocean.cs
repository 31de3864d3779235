// Stand-in for the "Ocean Community Next Gen" water asset (global class Ocean): no water surface is drawn; the height
// is the Ocean object's y plus a deterministic sine swell whose amplitude is the wave amount of SetWaves (0 = flat).
// Colours and wave, foam and specular settings keep what the game sets.
using UnityEngine;

public class Ocean : MonoBehaviour
{
	public static Ocean Singleton { get; private set; }

	public Color waterColor = new Color(0.1f, 0.3f, 0.4f, 1), surfaceColor = new Color(0.3f, 0.5f, 0.6f, 1);
	public float waves, choppy_scale = 2, waveDistanceFactor = 1, foamDuration = 2, reflectivity = 0.9f, specularity = 0.2f, specPower = 0.5f;
	public int foamUV = 2, bumpUV = 1;
	RenderTexture reflection;

	void Awake() { Singleton = this; }
	void OnDestroy() { if (Singleton == this) Singleton = null; }

	public void SetWaves(float wavesAmount) { waves = wavesAmount; }

	// Swell of amplitude `waves` (metres, two crossing sine trains) moving with game time.
	public float GetWaterHeightAtLocation2(float x, float y)
	{
		float t = Time.time;
		return transform.position.y + waves * 0.5f * (Mathf.Sin(0.2f * x + 1.1f * t) + Mathf.Sin(0.17f * y + 0.8f * t));
	}

	public Texture GetReflectionTexture() => reflection != null ? reflection : reflection = new RenderTexture(512, 512, 16);

	public void matSetVars() { }
	public void UpdateFog() { }
}
