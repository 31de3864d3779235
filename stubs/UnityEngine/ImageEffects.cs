// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): nothing is rendered; effects keep
// their settings. Twirl, Triangles and the setting enums (ImageEffectEnums.cs) are src's own.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ImageEffectBase : MonoBehaviour
	{
		public Shader shader;
		Material m_Material;
		protected Material material => m_Material != null ? m_Material : m_Material = new Material(shader);
	}

	public class ImageEffects
	{
		public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius) { }
	}

	public class PostEffectsBase : MonoBehaviour { }

	public class ScreenOverlay : PostEffectsBase
	{
		public float intensity = 1.0f;
	}
}
