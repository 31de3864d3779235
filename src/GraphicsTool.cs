/*
 * Copies a render texture's pixels into a new Texture2D that can be read on the CPU.
 */
using UnityEngine;

public class GraphicsTool
{
	// https://forum.unity3d.com/threads/how-do-i-save-rendertexture-contents-to-png-file.409889/

	public static Texture2D toTexture2D( RenderTexture rTex, int width = 512, int height = 512)
	{
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, true);
		// ReadPixels reads from the active render texture, so rTex is made active first and
		// remains active afterwards.
		RenderTexture.active = rTex;
		tex.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);

		tex.Apply();

		return tex;
	}
}
