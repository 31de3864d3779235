using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The configuration of a boat, set on its BoatFloat in the inspector. Positions are in the boat's
/// space, forces in N.
/// </summary>
[System.Serializable]
public class BoatParam
{
	public List<Engine> Engines = new List<Engine>();
	public List<Helm> Helms = new List<Helm>();
	public List<Compass> Compassi = new List<Compass>();

	// Each point carries an equal share of the weight when it sits at the water line; its lift
	// grows from nothing at FloatRange above the water.
	public Vector3[] HullPoints;
	public float FloatRange = 0.5f;
	// Damping of the hull points' vertical speed, per second.
	public float HeaveDamping = 4f;
	// Water drag along the keel, per metre, quadratic in the speed.
	public float ForwardDrag = 0.15f;
	// Damping of the hull points' sideways speed, per second, times (0.25 + keel length).
	public float LateralDrag = 4f;

	public Vector3 RudderPosition;
	// Sideways force of the full rudder per (m/s)^2 of the speed through the water.
	public float RudderForce = 100f;
	// Share of the thrust ahead that the full rudder turns sideways.
	public float PropWash = 0.3f;
	// Thrust astern as a share of the thrust ahead.
	public float ReverseEfficiency = 0.6f;
	// Sideways push at the propeller per thrust astern; the slider spans -PropWalkForce..PropWalkForce.
	public float PropWalkForce = 0.5f;

	// By BoatThrusterType: bow, stern.
	public Vector3[] ThrusterPositions = new Vector3[2];
	public float ThrusterForce = 1000f;

	// The helmsman's eyes; walking positions move from here in x and z.
	public Vector3 EyePosition;

	public List<MountPoint> MountPoints = new List<MountPoint>();
	// In order around the hull: fenders are dragged along the closed line through them.
	public List<FenderPoint> FenderPoints = new List<FenderPoint>();
	public string FenderPrefab = "Fender";
	public float FenderRopeLength = 0.5f;
}
