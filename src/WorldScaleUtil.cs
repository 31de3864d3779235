/*
 * Gathers static scene helpers for finding objects by name, normalizing angles, building rects,
 * converting lengths and locating rigidbody mount points. The inactive-inclusive search walks each
 * root depth-first and returns the first match or null, while FindGameObject throws instead.
 */
using UnityEngine;
using System.Collections.Generic;

public static class UnityExtensions
{
	/// <summary>
	/// Visits the object itself and every descendant, inactive ones included, because the root's
	/// own Transform is in the returned array.
	/// </summary>
	public static void RunOnChildren (this GameObject go, System.Action<GameObject> action)
	{
		if (go == null)
			return;

		Transform[] children = go.GetComponentsInChildren<Transform>(true);
		foreach (var o in children)
			action (o.gameObject);
	}
}


public class WorldTool : MonoBehaviour
{
	// dev world to real world scale
	const float W2R = 0.67f;

	public static GameObject FindGameObject (string name)
	{
		GameObject g = GameObject.Find (name);
		if (g == null)
		{
			throw new UnityException ("Cannot find GameObject '" + name + "'");
		}
		return g;

	}
	public static GameObject FindGameObjectInChildren (GameObject gob, string name)
	{
		if (gob.name == name)
		{
			return gob;
		}
		foreach (Transform t in gob.transform)
		{
			GameObject r = FindGameObjectInChildren (t.gameObject, name);
			if (r != null)
				return r;
		}
		return null;
	}
	public static GameObject FindGameObjectIncludingInactive (string name)
	{
		UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene ();
		GameObject[] rootObjects = scene.GetRootGameObjects ();
		foreach (var o in rootObjects)
		{
			GameObject r = FindGameObjectInChildren (o, name);
			if (r != null)
				return r;
		}
		return null;
	}

	// force all angles to lie in the range -180 .. + 180 degrees
	public static float AngleCorrection (float a)
	{
		// The C# remainder keeps the sign, so -190 stays -190 and then becomes 170. An input of
		// 540 gives 180, which is kept.
		a %= 360;
		if (a <= -180)
			return a + 360;
		else if (a > 180)
			return a - 360;
		return a;
	}

	/// <summary>
	/// Maps into 0 up to but excluding 360; for example, -30 gives 330.
	/// </summary>
	public static float AngleCorrectionAbs (float a)
	{
		a %= 360;
		if (a < 0)
			return a + 360;
		return a;
	}

	public static Rect RectFromCorners (Vector3[] corners)
	{
		Rect r = new Rect ();
		// GetWorldCorners yields bottom-left first and top-right third, so width and height come
		// out positive for an unrotated rect.
		r.x = corners [0].x;
		r.y = corners [0].y;
		r.width = corners [2].x - r.x;
		r.height = corners [2].y - r.y;
		return r;
	}

	public static Rect RectFromRectTransform (RectTransform rt)
	{
		Vector3[] c = new Vector3[4];
		rt.GetWorldCorners (c);
		return RectFromCorners (c);
	}

	public static Vector3 RotatePointAroundPivot (Vector3 point, Vector3 pivot, Vector3 angles)
	{
		Vector3 dir = point - pivot;
		// Rotate vector around pivot
		dir = Quaternion.Euler (angles) * dir;
		return dir + pivot;
	}

	public static GameObject FindClosestFromList (List<GameObject> list, Vector3 point)
	{

		// Objects whose squared local-position distance is 99999 or more are never picked, and an
		// empty list returns null.
		float dsq = 99999;
		GameObject nearest = null;

		for (int i = 0; i < list.Count; i++)
		{
			GameObject e = list [i];
			float dd = (e.transform.localPosition - point).sqrMagnitude;
			if (dd < dsq)
			{
				dsq = dd;
				nearest = e;
			}
		}

		return nearest;
	}

	public static float Length_WorldToReal (float v)
	{
		return v * W2R;
	}
	public static string Length_WorldToReal_Labeled (float v, string format = "F1")
	{
		return WorldTool.Length_WorldToReal (v).ToString (format) + "m";
	}

	public static float Length_RealToWorld (float v)
	{
		return v / W2R;
	}

	// generic mount points for children floats
	public static bool GetMountPointOnBodyForChild (GameObject inObj, out Vector3 mountPoint, out Rigidbody body)
	{
		body = inObj.GetComponent<Rigidbody> ();

		if (body == null)
			body = inObj.GetComponentInParent<Rigidbody> ();

		if (body == null)
		{
			mountPoint = Vector3.zero;
			return false;
		}

		// Expresses the object's position in the local space of the rigidbody found on it or on
		// its nearest parent.
		mountPoint = body.transform.InverseTransformPoint (inObj.transform.position);

		return true;
	}
}
