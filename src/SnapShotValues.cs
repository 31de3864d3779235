using UnityEngine;

/// <summary>
/// Marks the part of a boat that TopDownSnapshot copies for the top view.
/// </summary>
public class SnapShotValues : MonoBehaviour
{
	// Local position of the copy under the snapshot camera's object.
	public Vector3 Offset;

	/// <summary>
	/// The copy is taken out of the boat, so it gets this object's scale including its parents'.
	/// </summary>
	public Vector3 GetParentScaledSize()
	{
		return transform.lossyScale;
	}
}
