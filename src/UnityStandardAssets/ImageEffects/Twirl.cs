/*
 * Holds two image-effect classes. Triangles builds and caches meshes for a grid of width × height
 * cells, one triangle per cell, split so that no mesh exceeds a per-draw vertex limit. GetMeshes
 * rebuilds the meshes only when the cell count changes, and Cleanup destroys them. Twirl hands its
 * material, angle, center and radius to ImageEffects.RenderDistortion for each rendered frame.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
  internal class Triangles
  {

    static Mesh[] meshes = null;
    static int currentTris;

    static bool HasMeshes()
    {
      if (meshes == null)
        return false;

      for (int i = 0; i < meshes.Length; i++)
        if (null == meshes[i])
          return false;

      return true;
    }


    static void Cleanup()
    {
      if (meshes == null)
        return;

      for (int i = 0; i < meshes.Length; i++)
      {
        if (null != meshes[i])
        {
          GameObject.DestroyImmediate(meshes[i]);
          meshes[i] = null;
        }
      }

      meshes = null;
    }


    static Mesh[] GetMeshes(int totalWidth, int totalHeight)
    {
      // The cache key is only the product of width and height, so any grid with the same cell
      // count reuses the existing meshes.
      if (HasMeshes() && currentTris == totalWidth * totalHeight)
        return meshes;

      int maxTrisPerDraw = 65000 / 3;// This is the maximum number of triangles Graphics.DrawMeshNow can draw
      int totalTris = totalWidth * totalHeight;
      currentTris = totalTris;
      // Each mesh holds up to 21666 triangles (65000 / 3 in integer math). A 256 × 256 grid needs
      // 65536 triangles, giving four meshes of 21666, 21666, 21666 and 538.
      int meshCount = Mathf.CeilToInt((1.0f * totalTris) / (1.0f * maxTrisPerDraw));
      meshes = new Mesh[meshCount];
      int tris = 0;
      int i = 0;
      for (tris = 0; tris < totalTris; i++)
      {
        int currTriCount = Mathf.FloorToInt(Mathf.Clamp(totalTris - tris, 0, maxTrisPerDraw));
        meshes[i] = GetMesh(currTriCount, tris, totalWidth, totalHeight);
        tris += maxTrisPerDraw;
      }
      return meshes;
    }


    static Mesh GetMesh(int triCount, int triOffset, int totalWidth, int totalHeight)
    {
      Mesh m = new Mesh();
      // DontSave keeps the generated meshes out of saved scenes, so they stay alive until Cleanup
      // destroys them.
      m.hideFlags = HideFlags.DontSave;
      var vertices = new Vector3[triCount * 3];
      var uvs = new Vector2[triCount * 3];
      var uv2s = new Vector2[triCount * 3];
      var triangles = new int[triCount * 3];

      for (int i = 0; i < triCount; ++i)
      {
        int i3 = i * 3;
        int index = triOffset + i;
        float x = Mathf.Floor(index % totalWidth) / totalWidth;
        float y = Mathf.Floor(index / totalWidth) / totalHeight;
        // All three vertices share one position, so each triangle is collapsed to a point. The
        // first UV set labels the corners, and uv2 carries the cell position. With width 4, height
        // 2 and index 5, x = 0.25 and y = 0.5, which places the vertex at (-0.5, 0, 1).
        var v = new Vector3(x * 2 - 1, y * 2 - 1, 1.0f);

        vertices[i3] = v;
        vertices[i3 + 1] = v;
        vertices[i3 + 2] = v;

        uvs[i3 + 0] = new Vector2(0.0f, 0.0f);
        uvs[i3 + 1] = new Vector2(1.0f, 0.0f);
        uvs[i3 + 2] = new Vector2(0.0f, 1.0f);

        uv2s[i3 + 0] = new Vector2(x, y);
        uv2s[i3 + 1] = new Vector2(x, y);
        uv2s[i3 + 2] = new Vector2(x, y);

        triangles[i3] = i3;
        triangles[i3 + 1] = i3 + 1;
        triangles[i3 + 2] = i3 + 2;
      }

      m.vertices = vertices;
      m.triangles = triangles;
      m.uv = uvs;
      m.uv2 = uv2s;

      return m;
    }
  }
}

namespace UnityStandardAssets.ImageEffects
{
  /// <summary>
  /// ExecuteInEditMode makes the effect render in the editor as well, not only in play mode; a
  /// center of (0.5, 0.5) is the middle of the image.
  /// </summary>
  [AddComponentMenu ("Image Effects/Displacement/Twirl")]
  [ExecuteInEditMode]
	public class Twirl : ImageEffectBase
	{		
		public Vector2 radius 	= new Vector2(0.3f,0.3f);
		public float angle 			= 50;	
		public Vector2 center 	= new Vector2(0.5f,0.5f);
						
		// Called by camera to apply image effect
	  void OnRenderImage (RenderTexture source, RenderTexture destination) {		
      ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
    }
  }				
}
