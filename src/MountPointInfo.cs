using UnityEngine;

/// <summary>
/// One point of a boat where the player's lines are made fast: its configuration and the child
/// object of the boat that the line is tied to.
/// </summary>
public class MountPointInfo
{
	public MountPoint mountPoint;
	public GameObject gameObject;
}
