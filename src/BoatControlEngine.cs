/*
 * Turns throttle lever models in step with per-engine BProp values, and lets touch drags change
 * those values. Start finds each engine's lever, gives it an enlarged trigger collider for touch
 * hits, and connects BindReceiver to a BProp named "BoatThrottle" plus the engine index. A touch
 * that begins on a lever claims it under this component's owner id. While the touch moves, the
 * horizontal drag sets the lever angle, and the normalized angle is written to the BProp, whose
 * receiver rotates the model. Ending or cancelling the touch releases the lever.
 */
using System.Collections.Generic;
using UnityEngine;


public class BoatControlEngine : MonoBehaviour
{
    /// <summary>
    /// Lever travel in degrees on either side; BProp values from -1 to 1 map onto it.
    /// </summary>
    private const float MaxThrottleAngle = 75f;
    public bool AllowTouch = true;
    /// <summary>
    /// The owner id from MultiTouchControl marks touches this component has claimed.
    /// </summary>
    private int MyTouchOwner;

    private BoatFloat cBoatfloat;
    private BoatParam BoatConfig;
	
	protected List<CObject> Objects;

	void Start () 
	{
        MyTouchOwner = MultiTouchControl.GetNextOwnerId();

        Objects = new List<CObject>();
		
		cBoatfloat = GetComponent<BoatFloat>();
        BoatConfig = cBoatfloat.GetBoatConfig();
		
		int c = 0;
		foreach(Engine mconfig in BoatConfig.Engines)
		{
			GameObject g = GameObject.Find(mconfig.ThrottleModelName);
			if(g!=null)
			{
				CObject cobj = new CObject();
				cobj.idx = c;
				cobj.gameobject = g;
				Objects.Add(cobj);
				var trigger = g.AddComponent<BoxCollider>();
                trigger.isTrigger = true;
                // Enlarges the collider's initial box to make the lever easier to hit.
                trigger.size = new Vector3(trigger.size.x * 10f, trigger.size.y * 3f, trigger.size.z * 5f);
                cobj.bind = BProp.Use("BoatThrottle" + c);
                cobj.bind.idx = c;
                cobj.bind.ConnectReceiver(BindReceiver);
            }
			else
				Debug.LogError("Cannot find throttles by name " + mconfig.ThrottleModelName);
			// The index advances even for missing levers, so BProp names and idx stay tied to the
			// engine order in the config.
			c++;
		}
		Debug.Log(Objects.Count + " throttles found");
		
        if (AllowTouch)
            MultiTouchControl.onNotification += touchNotification;
    }
    /// <summary>
    /// The lever is looked up by its engine index, as a throttle model that was not found leaves
    /// no entry in Objects.
    /// </summary>
    void BindReceiver(BProp data)
    {
        CObject cobj = Objects.Find(o => o.idx == data.idx);
        // For example, a value of 0.5 turns the lever to 37.5 degrees.
        SetObjectRotation(cobj.idx, cobj.gameobject, data.asFloat * MaxThrottleAngle);
    }

    void OnDestroy()
    {
        foreach (CObject cobj in Objects)
            cobj.bind.DisconnectReceiver(BindReceiver);
        MultiTouchControl.onNotification -= touchNotification;
    }

    protected class CObject
    {
        public int idx;
        public GameObject gameobject;
        public Vector3 TouchedPointInsideObject;
        /// <summary>
        /// Degrees of lever rotation per unit of horizontal drag.
        /// </summary>
        public float ObjectRotationSpeed = 1f;
        public Vector2 ObjectDragPosition0;
        public float ObjectRotation;
        /// <summary>
        /// A value of -1 means no finger is dragging this lever.
        /// </summary>
        public int ObjectDragFingerId = -1;
        public BProp bind;
    }

	private CObject findByFingerId(int fingerId)
	{		
		foreach(CObject o in Objects)
		{
			if(fingerId==o.ObjectDragFingerId)
			{
				return o;
			}
		}
		return null;
	}

    void touchNotification(MTouch mtouch)
    {
        switch (mtouch.phase)
        {
            case TouchPhase.Moved:

                if (mtouch.ownerId == MyTouchOwner)
                {
                    CObject cobj = findByFingerId(mtouch.fingerId);
                    if (cobj != null)
                    {
                        // A double tap resets the throttle to 0 and restarts the drag from the
                        // current finger position and lever angle.
                        if (mtouch.isDoubleTap)
                        {
                            cobj.bind.asFloat = 0f;
                            cobj.ObjectDragPosition0 = mtouch.nowPosition;
                            cobj.ObjectRotation = cobj.gameobject.transform.eulerAngles.x;
                        }

                        // Dragging left raises the angle: starting from 10 degrees, a drag 30
                        // units to the left gives 40 degrees and writes 40/75 ≈ 0.53.
                        Vector2 v = mtouch.nowPosition - cobj.ObjectDragPosition0;
                        float d = -v.x;
                        float angle = Mathf.Clamp(cobj.ObjectRotation + d * cobj.ObjectRotationSpeed, -MaxThrottleAngle, MaxThrottleAngle);
                        cobj.bind.asFloat = angle/MaxThrottleAngle;
                    }
                    // While the finger still hits a lever, the drag start and the base angle are
                    // taken afresh from that lever.
                    checkTouchMyObjects(mtouch);
                }
                break;
            case TouchPhase.Began:
                checkTouchMyObjects(mtouch);
                break;
            case TouchPhase.Ended:
            case TouchPhase.Canceled:
                {
                    CObject cobj = findByFingerId(mtouch.fingerId);
                    if (cobj != null)
                        cobj.ObjectDragFingerId = -1;
                }
                break;
        }
    }

    private void checkTouchMyObjects(MTouch mt)
    {
        if (!mt.didHitSomething)
            return;

        for (int i = 0; i < Objects.Count; i++)
        {
            CObject cobj = Objects[i];

            if (cobj.gameobject == mt.hit.collider.gameObject)
            {
                // Unlike the wheel, a claimed lever switches continuous raycasting off.
                mt.continuousRaycasting = false;
                mt.ownerId = MyTouchOwner;
                cobj.ObjectDragPosition0 = mt.nowPosition;
                cobj.ObjectDragFingerId = mt.fingerId;
                cobj.ObjectRotation = cobj.gameobject.transform.eulerAngles.x;
                cobj.TouchedPointInsideObject = cobj.gameobject.transform.InverseTransformPoint(mt.hit.point);

                cobj.TouchedPointInsideObject = Quaternion.Euler(0, cobj.ObjectRotation, 0) * cobj.TouchedPointInsideObject;
                
                // Unity reports angles as 0..360, so 350 becomes -10 to match the ±75 range.
                if (cobj.ObjectRotation > 180f)
                    cobj.ObjectRotation -= 360;
            }
        }
    }

    public void SetObjectRotation(int engineIdx, GameObject o, float angle)
    {
        // Only the x angle changes; y and z keep their current world values.
        o.transform.eulerAngles = new Vector3(angle, o.transform.eulerAngles.y, o.transform.eulerAngles.z);
    }

}
