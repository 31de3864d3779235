using UnityEngine;

/// <summary>
/// Sits on an area's trigger collider and passes its trigger messages on to the ICollisionTrigger
/// above it (e.g. a TriggerArea). The other side is given as the object of its rigidbody, so a boat
/// made of several colliders counts as the boat.
/// </summary>
public class CollisionTriggerRelay : MonoBehaviour
{
	void OnTriggerEnter(Collider other)
	{
		gameObject.GetComponentInParent<ICollisionTrigger>().OnColliderEnter(GetComponent<Collider>(), _body(other));
	}

	void OnTriggerExit(Collider other)
	{
		gameObject.GetComponentInParent<ICollisionTrigger>().OnColliderExit(GetComponent<Collider>(), _body(other));
	}

	static GameObject _body(Collider other)
	{
		Rigidbody rb = other.gameObject.GetComponentInParent<Rigidbody>();
		return rb != null ? rb.gameObject : other.gameObject;
	}
}
