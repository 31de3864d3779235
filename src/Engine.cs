using UnityEngine;

/// <summary>
/// One engine of a boat: the model of its throttle lever and where and how hard its propeller
/// pushes.
/// </summary>
[System.Serializable]
public class Engine
{
	public string ThrottleModelName;
	// The propeller, in the boat's space; a hit near it while it turns breaks it.
	public Vector3 Position;
	// Thrust at full throttle ahead, in N.
	public float Power = 3000f;
}
