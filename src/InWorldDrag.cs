/*
 * Drags this object over the ground plane by touch. A touch that begins unowned on its collider is
 * claimed, and its world point and the object's position are recorded. Each later move then shifts
 * the object by the touch's world displacement.
 */
using UnityEngine;

public class InWorldDrag : MonoBehaviour
{
	private int 		MyTouchOwner;
	private Vector3 	touchPoint0;
	private Vector3 	position0;
	private Collider	myCollider;
	
	private void Start ()
	{
		MyTouchOwner = MultiTouchControl.GetNextOwnerId();
		MultiTouchControl.onNotification += touchNotification;
		myCollider = GetComponent<Collider>();
	}

	private void OnDestroy()
	{
		MultiTouchControl.onNotification -= touchNotification;
	}

	private void touchNotification(MTouch mtouch)
	{
		switch (mtouch.phase) {
			case TouchPhase.Moved:
				if (mtouch.ownerId == MyTouchOwner && mtouch.HasMoved ()) {
					Vector3 touchPoint = _TouchToWorld (mtouch, true);
					// Example: a touch that started at (2,0,3) and is now at (5,0,1) adds (3,0,-2)
					// to the starting position.
					transform.position = position0 + (touchPoint-touchPoint0);
				}
				break;
			case TouchPhase.Began:
				if (mtouch.isDoubleTap) {
				}
				// Setting ownerId marks the touch as taken, so later Moved events for it match
				// MyTouchOwner.
				if (mtouch.ownerId == MultiTouchControl.NoOwner && mtouch.hit.collider == myCollider) {
					mtouch.ownerId = MyTouchOwner;
					touchPoint0 = _TouchToWorld(mtouch, true);
					position0 = transform.position;
				}
				break;
			case TouchPhase.Canceled:
				if (mtouch.ownerId == MyTouchOwner) {
				}
				break;
			case TouchPhase.Ended:
				if (mtouch.ownerId == MyTouchOwner) {
				}
				break;
		}
		
	}
	
	private Vector3 _TouchToWorld(MTouch mTouch, bool zeroY = false)
	{
		float 	h = Camera.main.transform.position.y;
		// The camera's height is used as the depth in front of the camera, and zeroY then flattens
		// the point onto y = 0.
		Vector3 point = Camera.main.ScreenToWorldPoint( new Vector3(mTouch.nowPosition.x, mTouch.nowPosition.y, h) );
		if (zeroY) {
			point.y = 0f;
		}
		return point;
	}


}
