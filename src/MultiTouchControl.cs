/*
 * Turns Unity touches into MTouch records that last across frames, keyed by finger id, and raises
 * a static event for each one. When a touch begins, it raycasts from the main camera and notifies
 * once per hit, or once with no hit. Handlers claim a touch by setting ownerId to an id from
 * GetNextOwnerId, since 0 means unclaimed; a claimed touch beginning again soon after counts as a
 * double tap.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
public enum MouseButton {
	 NoButton,Right,Left,Middle
}

public class MTouch {
	public Vector2 beganPosition;
	public Vector2 nowPosition;
	public Vector2 lastPosition;
	public TouchPhase phase;
	public int fingerId;
	public bool didHitSomething;
	public bool continuousRaycasting;
	public RaycastHit hit;
	public int ownerId;
	public bool isDoubleTap;

	public void blockFurtherUse() {
		// Gives an unclaimed touch an owner id that handlers filtering by their own id will skip.
		if(ownerId==MultiTouchControl.NoOwner)
			ownerId=9999999;
	}
	public bool HasMoved() {
		return lastPosition != nowPosition;
	}
	private Vector2 _FitResolution(Vector2 p) {
		// Scales to an 800×600 reference: x 960 on a 1920-wide screen becomes 400.
		return new Vector2 ( p.x*800/Screen.width,p.y*600/Screen.height);
	}
	public Vector2 nowPositionCorrected ()
	{
		return _FitResolution (nowPosition);
	}
	public Vector2 lastPositionCorrected ()
	{
		return _FitResolution (lastPosition);
	}
}

public class MultiTouchControl : MonoBehaviour {
	private static int OwnerIdCounter=0;
	public const int NoOwner=0;
	public delegate void TouchNotification(MTouch mtouch);
	public static event TouchNotification onNotification;
	private static MultiTouchControl _instance=null;
	private static bool _enabled=true;
	protected List<MTouch> mTouches;
	[Tooltip("Objects will only trigger a touch, when within this range.")]
	public float MaxDistanceForHit=40;
	[Tooltip("Recognize Double Tap within seconds")]
	public float DoubleTapTime=0.35f;
	Dictionary<int,float> lastTapTime=new Dictionary<int, float>();

	public static MultiTouchControl Shared() {
		return _instance;
	}
	public static void SetEnabled (bool b)
	{
		_enabled=b;
	}
	public void Enable(bool b) {
		_enabled=b;
	}

	public List<MTouch> GetTouches() {
		return mTouches;
	}
	public static int GetNextOwnerId() {
		// Pre-increment makes the first id 1, so every handed-out id is above NoOwner.
		return ++OwnerIdCounter;

	}
	void Start ()
	{

		if(_instance!=null) Debug.LogError("Only one instance of MultiTouchControl should exist !");
		 _instance=this;
		mTouches=new List<MTouch>();
		Debug.Log("DPI="+Screen.dpi+" W="+Screen.width+" H="+Screen.height);
	}
	void OnDestroy() {
		_instance=null;
	}
	void Update () {
		if(!_enabled) return;
		// The list is rebuilt each frame, so records for fingers no longer reported are dropped,
		// while existing ones keep their owner and start position.
		List<MTouch> ts = new List<MTouch> ();
		for(int i=0;i<Input.touchCount;i++) {
			Touch t = Input.GetTouch(i);
			MTouch mt=null;
			foreach(MTouch m in mTouches) {
				if(t.fingerId==m.fingerId) {
					mt=m;
					break;
				}
			}
			if(mt==null) {
				mt=new MTouch();
				mt.fingerId=t.fingerId;
			}
			mt.nowPosition=t.position;
			mt.phase=t.phase;
			ts.Add(mt);
		}
		mTouches=ts;
		for(int i=0;i<mTouches.Count;i++) {
			MTouch mt=mTouches[i];

			switch(mt.phase) {

			case TouchPhase.Began:
				mt.ownerId=NoOwner;
				mt.lastPosition=mt.beganPosition=mt.nowPosition;

				FindGameObjectHitAt(mt);
				break;

			case TouchPhase.Moved:
				// A moved touch with continuous raycasting notifies through the raycast instead;
				// lastPosition is updated after the notification, so handlers still see the
				// previous position.
				if(mt.continuousRaycasting && mt.nowPosition!=mt.lastPosition) {
					FindGameObjectHitAt(mt);
				} else {
					onNotification(mt);
				}
				mt.lastPosition=mt.nowPosition;
				break;

			case TouchPhase.Stationary :
					onNotification(mt);
				break;

			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				onNotification(mt);
				break;
			}

		}



	}

	void FindGameObjectHitAt(MTouch mt) {
		Ray ray = Camera.main.ScreenPointToRay(mt.nowPosition);
		mt.didHitSomething=false;




		RaycastHit[] hits=Physics.RaycastAll(ray.origin,ray.direction,MaxDistanceForHit);
		// Each hit is sent separately with mt.hit set, so a handler may get several notifications
		// for one touch.
		foreach(var hit in hits) {
			mt.hit=hit;
			mt.didHitSomething=true;
			onNotification(mt);
		}
		if(!mt.didHitSomething) {
			onNotification(mt);
		}

		// doubletap
		if(mt.ownerId>NoOwner && mt.phase==TouchPhase.Began) {
			var id=mt.ownerId;
			if(lastTapTime.ContainsKey(id)) {
				if(lastTapTime[id]>Time.realtimeSinceStartup-DoubleTapTime) {
					mt.isDoubleTap=true;
					onNotification(mt);
					
				}
				lastTapTime.Remove(id);
			}
			lastTapTime.Add(id,	Time.realtimeSinceStartup);
		}
	}
}
