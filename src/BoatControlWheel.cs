/*
 * Turns the helm wheel models in step with the shared "BoatRuder" BProp, and lets a touch drag on
 * a wheel change that value. Start finds each configured wheel, adds a trigger collider and
 * subscribes to the BProp with a callback that converts the normalized value back to degrees and
 * rotates every wheel. A single drag state is kept for all wheels: a touch that begins on any
 * wheel claims it. Movement is turned into rotation according to which quadrant of the wheel was
 * touched.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatControlWheel : MonoBehaviour
{
    private const float MaxWheelAngle = 170f;
    public bool AllowTouch = true;
    /// <summary>
    /// Degrees of wheel rotation per unit of drag movement.
    /// </summary>
    public float ObjectRotationSpeed = 0.5f;
    private int MyTouchOwner;
    private int ObjectDragFingerId = -1;
    private BoatFloat cBoatfloat;
    private BoatParam BoatConfig;
    private Vector3 TouchedPointInsideObject;
    private Vector2 ObjectDragPosition0;
    private float ObjectRotation;

    protected List<GameObject> Objects;
    private BProp ruderValue;

    void Start()
    {
        MyTouchOwner = MultiTouchControl.GetNextOwnerId();

        Objects = new List<GameObject>();

        cBoatfloat = GetComponent<BoatFloat>();
        BoatConfig = cBoatfloat.GetBoatConfig();

        foreach (Helm mconfig in BoatConfig.Helms)
        {
            GameObject g = GameObject.Find(mconfig.WheelModelName);
            if (g != null)
            {
              	var trigger = g.AddComponent<BoxCollider>();
                trigger.isTrigger = true;
                Objects.Add(g);
            }
            else
                Debug.LogError("Cannot find wheel by name " + mconfig.WheelModelName);
        }
        Debug.Log(Objects.Count + " wheels found");

        if (AllowTouch) MultiTouchControl.onNotification += touchNotification;

        ruderValue = BProp.Use("BoatRuder", delegate (BProp data)
        {
            SetObjectRotation(data.asFloat * -MaxWheelAngle);   // Convert normalized value to the degrees (-170..170)
        });
    }
    void OnDestroy()
    {
        MultiTouchControl.onNotification -= touchNotification;
    }

    void touchNotification(MTouch mtouch)
    {
        switch (mtouch.phase)
        {
            case TouchPhase.Moved:

                if (mtouch.ownerId == MyTouchOwner)
                {
                    if (ObjectDragFingerId >= 0)
                    {
                        Vector2 v = mtouch.nowPosition - ObjectDragPosition0;
                        // The signs follow the touched quadrant so that moving along the rim turns
                        // the wheel; for example, a point above and right of centre gives d = -v.x
                        // + v.y.
                        float d = TouchedPointInsideObject.y > 0 ? -v.x : v.x;
                        d += TouchedPointInsideObject.x < 0 ? -v.y : v.y;
                        // For example, starting from 0 with d = 100 and speed 0.5, the angle is
                        // 50; it is written as -50/170 ≈ -0.29, and the callback turns it back
                        // into 50 degrees.
                        float angle = Mathf.Clamp(ObjectRotation + d * ObjectRotationSpeed, -MaxWheelAngle, MaxWheelAngle);
                        ruderValue.asFloat = - angle / MaxWheelAngle;
                    }
                    checkTouchMyObjects(mtouch);
                }
                break;
            case TouchPhase.Began:
                checkTouchMyObjects(mtouch);
                break;
            case TouchPhase.Ended:
            case TouchPhase.Canceled:
                if (ObjectDragFingerId == mtouch.fingerId)
                    ObjectDragFingerId = -1;
                break;
        }
    }

    private void checkTouchMyObjects(MTouch mt)
    {
        if (!mt.didHitSomething) return;

        for (int i = 0; i < Objects.Count; i++)
        {
            GameObject o = Objects[i];
            if (o == mt.hit.collider.gameObject)
            {
                // Unlike the throttle levers, continuous raycasting stays on during a wheel drag.
                mt.continuousRaycasting = true;
                mt.ownerId = MyTouchOwner;
                ObjectDragPosition0 = mt.nowPosition;
                ObjectDragFingerId = mt.fingerId;
                ObjectRotation = o.transform.eulerAngles.z;

                TouchedPointInsideObject = o.transform.InverseTransformPoint(mt.hit.point);
                // The hit point is turned by the wheel's current z angle, so the quadrant tests in
                // the drag use where the point sits as the wheel is now turned.
                TouchedPointInsideObject = Quaternion.Euler(0, 0, ObjectRotation) * TouchedPointInsideObject;

                // Converts 0..360 into -180..180; for example, 190 becomes -170.
                if (ObjectRotation > 180f)
                    ObjectRotation -= 360;
            }
        }

    }

    public void SetObjectRotation(float angle)
    {
        angle = Mathf.Clamp(angle, -MaxWheelAngle, MaxWheelAngle);
        // This reads the first wheel, so at least one wheel must have been found; its x and y
        // angles are copied onto every wheel along with the new z angle.
        Vector3 v = new Vector3(Objects[0].transform.eulerAngles.x, Objects[0].transform.eulerAngles.y, angle);
        for (int i = 0; i < Objects.Count; i++)
        {
            GameObject o = Objects[i];
            o.transform.eulerAngles = v;
        }
    }

}
