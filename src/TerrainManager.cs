/*
 * Exposes the terrain registered in Start through static calls for toggling it, showing or hiding
 * trees, and scaling its base-map distance.
 */
using UnityEngine;

public class TerrainManager : MonoBehaviour
{
	static TerrainManager Instance;

	public Terrain terrain;
	float _baseMapDistance;

	public static void SetActive (bool b)
	{
		Instance.gameObject.SetActive (b);
	}

	public static bool IsActive ()
	{
		return Instance.gameObject.activeInHierarchy;
	}

	public static void ShowTrees (bool b)
	{
		if (b)
			Instance.terrain.treeDistance = 1000;
		else
			Instance.terrain.treeDistance = 1;
	}

	public static bool TreesVisible ()
	{
		return Instance.terrain.treeDistance > 1;
	}

	public static void SetQuality (float v)
	{
		// Scales the distance captured in Start, so repeated calls with 0.5 each give half the
		// original instead of compounding.
		Instance.terrain.basemapDistance = Instance._baseMapDistance * v;
	}

	void Start ()
	{
		Instance = this;
		terrain = GetComponentInChildren<Terrain> ();
		ShowTrees (false);

		_baseMapDistance = terrain.basemapDistance;
	}
}
