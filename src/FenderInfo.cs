using UnityEngine;

/// <summary>
/// One fender hanging on a boat: the boat, the fender point it was hung at and where it hangs now.
/// </summary>
public class FenderInfo
{
	public BoatFloat objectFloat;
	public FenderPoint fenderPoint;
	// The fender, with its Fender component.
	public GameObject gameObject;
	// The fender's body, with its collider and Rigidbody.
	public GameObject fenderObject;
	// Where the fender hangs, in the boat's space.
	public Vector3 localPosition;
}
