/*
 * Reports progress from 0 to 1 over a duration through a temporary component added to the target's
 * object. It calls with 0 at once and with 1 at the end, then calls the optional done callback.
 * The component is scheduled for destruction 0.2 s after the duration.
 */
using UnityEngine;
using System.Collections;

public class TimedAnimation : MonoBehaviour
{
	public delegate void AnimateCallback (float progress);
	public delegate void DoneCallback (); 
	public AnimateCallback callback;
	public DoneCallback done;
	public float duration;

	public static void Start (MonoBehaviour target, float duration, AnimateCallback aCallback)
	{
		Start (target, duration, aCallback, null);
	}

	public static void Start (MonoBehaviour target, float duration, AnimateCallback aCallback, DoneCallback done)
	{
		aCallback (0);
		var timedAnimation = target.gameObject.AddComponent<TimedAnimation> ();
		timedAnimation.callback = aCallback;
		timedAnimation.duration = duration;
		timedAnimation.done = done;
		timedAnimation.StartCoroutine ("Animate");
		Destroy (timedAnimation, duration+0.2f);
	}

	IEnumerator Animate ()
	{
		var endTime = Time.realtimeSinceStartup + duration;
		while (Time.realtimeSinceStartup <= endTime)
		{
			// Remaining time over duration is turned into elapsed fraction: halfway through,
			// Lerp(1, 0, 0.5) gives 0.5.
			float progress = Mathf.Lerp (1f, 0f, (endTime - Time.realtimeSinceStartup) / duration);
			callback (progress);
			yield return new WaitForEndOfFrame ();
		}

		callback (1);

		// optional callback when we are done
		if (done != null)
			done ();
	}
}
