/*
 * Awake sets IsActive, so scene objects built afterwards get an InWorldDrag component.
 */
using UnityEngine;

public class SceneEditor : MonoBehaviour {
	public static bool IsActive 		= false;
	public static SceneEditor instance 	{get; private set;}

	void Awake()
	{
		IsActive 	= true;
		instance 	= this;
	}


}
