using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// The prefab templates that the game loads with Resources.Load, as the engine's prefab files would hold them.
/// </summary>
public static class HostPrefabs
{
	public static void Register()
	{
	}
}
