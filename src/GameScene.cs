/*
 * Holds a scene-wide instance, set in Awake, that collects the MountPoints registered for the
 * scene. Start replaces the list with an empty one, so it begins each scene empty. A MountPoint
 * either follows a GameObject or uses a fixed, optionally scaled position.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameScene : MonoBehaviour
{
	public static GameScene instance {
		get;
		private set;
	}

	public List<MountPoint> mountPoints {
		get;
		private set;
	}

	void Awake() {
		instance = this;
	}

	void Start() {
		Wipe();
	}

	public void Wipe() {
		this.mountPoints = new List<MountPoint>();
	}

	/// <summary>
	/// Duplicates are recognised by reference, because the MountPoint class shown does not override
	/// Equals.
	/// </summary>
	public void RegisterMountPoint( MountPoint aPoint ) {
		if (this.mountPoints.Contains(aPoint))
			return;

		this.mountPoints.Add( aPoint );
	}
}

public class MountPoint
{
	public string Id;
	public GameObject GameObject;
	public string ModelName;
	public Vector3 Position;
	public Vector3 PositionScale = new Vector3(1f,1f,1f);
	// Directions in degrees in which lines can leave this point, 0 being straight out to the side; set from the boat's configuration.
	public float[] Directions = new float[] { 0f };

	public Vector3 GetPosition() {
		if (GameObject == null)
			return(Position);
		return(GameObject.transform.position);
	}

	/// <summary>
	/// The scale applies only to the stored Position: Position (2,1,4) with scale (0.5,1,2) gives
	/// (1,1,8). A bound GameObject's world position is returned unscaled.
	/// </summary>
	public Vector3 GetPositionScaled() {
		if (GameObject == null)
			return(new Vector3(Position.x * PositionScale.x, Position.y * PositionScale.y, Position.z * PositionScale.z));
		return(GameObject.transform.position);
	}
}
