/*
 * Base for components that push a Rigidbody found on this object or its children. Start throws if
 * no Rigidbody exists.
 */
using UnityEngine;
using System;

public abstract class BodyForceHandler : MonoBehaviour 
{
	[NonSerialized]
	public Rigidbody body;

	void Start ()
	{
		body = gameObject.GetComponentInChildren<Rigidbody>();
		if (body == null) {
			throw new Exception("BodyForceHandler needs to find a RigidBody");
		}
	}

	/// <summary>
	/// Works only after Start has found the body; before that, body is null.
	/// </summary>
	public void AddForceAtPosition(Vector3 force, Vector3 wpos)
	{
		body.AddForceAtPosition (force, wpos);
	}
}
