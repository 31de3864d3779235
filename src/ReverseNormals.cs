using UnityEngine;

// Put this script on a skysphere and it will show the inside of it.
[RequireComponent (typeof (MeshFilter))]
public class ReverseNormals : MonoBehaviour
{
	void Start ()
	{
		MeshFilter filter = GetComponent (typeof (MeshFilter)) as MeshFilter;
		if (filter != null)
		{
			// Reading MeshFilter.mesh gives this object its own mesh instance, so the shared asset
			// is not altered.
			Mesh mesh = filter.mesh;
			
			Vector3[] normals = mesh.normals;
			for (int i=0;i<normals.Length;i++)
				normals[i] = -normals[i];
			mesh.normals = normals;
			
			for (int m=0;m<mesh.subMeshCount;m++)
			{
				int[] triangles = mesh.GetTriangles(m);
				// Swapping two indices reverses each triangle's winding, so the inside faces
				// render. Normals are flipped to match for lighting.
				for (var i=0;i<triangles.Length;i+=3)
				{
					int temp = triangles[i + 0];
					triangles[i + 0] = triangles[i + 1];
					triangles[i + 1] = temp;
				}
				mesh.SetTriangles(triangles, m);
			}
		}
	}
}
