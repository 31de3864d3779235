/*
 * Shows a pulsing marker that attaches to a target transform, grows in when shown and shrinks away
 * when hidden. Static ShowAt and Hide reach the instance registered in Start, so Start must run
 * first. The fade coroutines drive _scale, and Update multiplies the sine pulse around Size by it
 * each frame.
 */
using UnityEngine;
using System.Collections;

public class Hilite : MonoBehaviour
{
	static Hilite _instance;

	public float PulseSpeed = 3;
	public float Amplitude = 0.1f;
	float Size;
	float _amplitude;
	float _scale;

	public static void ShowAt (Transform target, float size)
	{
		if (!_instance.gameObject.activeSelf)
			_instance.gameObject.SetActive (true);
		
		_instance.StartCoroutine ("FadeIn");
		_instance.transform.position = target.position;
		_instance.transform.parent = target;
		_instance.SetSize (size);
	}

	public static void Hide ()
	{
		_instance.StartCoroutine ("FadeOut");
	}

	void SetSize (float s)
	{
		Size = s;
		_amplitude = Amplitude * s;
	}

	// Use this for initialization
	void Start ()
	{
		_instance = this;
		SetSize (transform.localScale.x);
		gameObject.SetActive (false);
	}

	IEnumerator FadeIn ()
	{
		// Both fades are started by name, so stopping by name ends a running one.
		StopCoroutine ("FadeOut");
		// Starting at 0.3 and growing by 1.3 per 0.03 s step, the loop passes 1 after five steps
		// (0.3 to about 1.11), then clamps to 1.
		_scale = .3f;
		while (_scale < 1)
		{
			yield return new WaitForSeconds (0.03f);
			_scale *= 1.3f;
		}
		_scale = 1;
	}

	IEnumerator FadeOut ()
	{
		StopCoroutine ("FadeIn");

		while (_scale > 0.2f)
		{
			yield return new WaitForSeconds (0.03f);
			_scale *= 0.9f;
		}
		_scale = 0;
		gameObject.SetActive (false);
		transform.parent = null;
	}

	// Update is called once per frame
	void Update ()
	{
		float s = (Mathf.Sin (Time.time * PulseSpeed) * _amplitude + Size) * _scale;
		transform.localScale = new Vector3 (s, s, s);
	}
}
