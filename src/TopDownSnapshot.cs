using UnityEngine;

public class TopDownSnapshot : MonoBehaviour
{
	static TopDownSnapshot Instance;

	public Camera MyCamera;
	public Light MyLight;

	void Start()
	{
		Instance = this;
		gameObject.SetActive (false);
		MyCamera.enabled = false;
	}

	// given a gameobject and an render texture, generate a snapshot to the texture
	public static void MakeTexture(SnapShotValues ssv, RenderTexture outTexture)
	{
		Instance.gameObject.SetActive (true);

		// create instance of the gob
		GameObject _cpy = GameObject.Instantiate (ssv.gameObject);
		_cpy.layer = LayerMask.NameToLayer("UI");

		// Every child must share the layer, or parts of the copy would fall outside the camera's
		// view.
		_cpy.RunOnChildren (delegate(GameObject child) {
			
			child.layer = _cpy.layer;

		});

		_cpy.transform.SetParent (Instance.gameObject.transform);
		_cpy.transform.localScale = ssv.GetParentScaledSize();
		_cpy.transform.localPosition = ssv.Offset;

		// render the result to outTexture
		Instance.MyCamera.targetTexture = outTexture;

		Instance.MyCamera.Render ();
		GameObject.Destroy (_cpy);

		Instance.gameObject.SetActive (false);
	}

}
