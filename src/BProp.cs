/*
 * Keeps one shared float per string key in a lazily created static dictionary, and calls each
 * connected callback with the binding whenever the float is set or Broadcast runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class BProp
{
	public delegate void TargetSet(BProp data);

	public int  					idx;
	private float 					dFloat;
	public List<TargetSet>			targetSet;
	private static Dictionary<string,BProp> ActiveBindings;


	private BProp()
	{
		targetSet 	= new List<TargetSet>();
		dFloat		= 0f;
	}

	public static BProp Use(string key)
	{
		return Use (key, null);
	}
	/// <summary>
	/// An unknown key gets a new binding. A callback passed here is connected and run once straight
	/// away. Passing the same callback again adds it a second time, so it then fires twice per
	/// change.
	/// </summary>
	public static BProp Use(string key, TargetSet callback)
	{
		if (ActiveBindings == null) {
			ActiveBindings = new Dictionary<string, BProp> ();
		}

		BProp binding;
	
		if (! ActiveBindings.TryGetValue (key, out binding)) {
			binding = new BProp ();
			ActiveBindings.Add (key, binding);
		}
		if (callback != null) {
			binding.ConnectReceiver (callback);
		}

		return binding;
	}

	public float asFloat
	{
		get {
			return dFloat;
		} 
		set {
			dFloat = value;
			Broadcast();
		}
	}

	public void ConnectReceiver(TargetSet setter)
	{
		targetSet.Add(setter);
		setter(this);
	}

	public void DisconnectReceiver(TargetSet setter)
	{
		targetSet.Remove (setter);
	}

	public void Broadcast()
	{
		for (int i = 0; i < targetSet.Count; i++) {
			targetSet[i](this);
		}
	}

}
