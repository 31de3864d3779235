/*
 * Points the light at the indexed object, then renders one frame through the camera and switches
 * it off again.
 */
using UnityEngine;

public class ActiveSelectorRenderer : MonoBehaviour
{
	public Light Light;
	public GameObject[] Objects;
	public Camera Camera;

	void Start () {
	
	}

	public void HiliteObject (int idx)
	{
		Light.transform.LookAt (Objects [idx].transform);
		Camera.enabled = true;
		Camera.Render ();
		Camera.enabled = false;
	}
}
