/*
 * Steering wheel that turns touch drags into the shared "BoatRuder" value. The value runs from -1
 * to 1, because the wheel angle is clamped to ±170 degrees and divided by -170. A touch is claimed
 * only if it begins inside the unrotated wheel rect and no control owns it yet. Later moves of
 * that touch turn the wheel by a drag-based delta. When ReverseRuderActive is set, camera "behind"
 * messages flip rotDir and mirror the wheel, so the mapping between angle and rudder value
 * reverses.
 */
using UnityEngine;

public class UIWheel : MonoBehaviour 
{
    public static bool ReverseRuderActive = true;

    public GameObject Player;
    public float DragSpeed = 0.5f;
    const float MaxWheelAngle =170.0f;

    int MyTouchOwner = 0;

    Vector2 lastTouchPosition;

    Rect myRect;

    BProp ruderValue;
    float rotDir = 1.0f;

	void Start () 
    {
        ruderValue = BProp.Use("BoatRuder", (BProp data)=>
        {
            // The visible wheel angle is derived only from the property value here and in
            // GotCameraMessage; the touch handler writes the value, not the transform.
            transform.eulerAngles = new Vector3(0, 0, data.asFloat * -MaxWheelAngle * rotDir);
        }
        );

        if(AppControl.VREnabled)
        {

        }
        else
        {
            // Outside VR the stored preference, false by default, overrides the static default of
            // true, and SetReverseRuderActive writes it straight back.
            SetReverseRuderActive(Preferences.GetBool("ReverseRuderActive", false));
        }

        MyTouchOwner = MultiTouchControl.GetNextOwnerId();
        MultiTouchControl.onNotification += touchNotification;
        CameraControl.onNotification += GotCameraMessage;
	}

    void initRect()
    {
        // The z rotation is zeroed while measuring, so the rect covers the unrotated wheel rather
        // than the bounding box of a tilted one, and is then restored.
        Vector3 oldrot = transform.eulerAngles;
        transform.eulerAngles = new Vector3(oldrot.x, oldrot.y, 0);

        RectTransform rt = GetComponent<RectTransform>();
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        myRect = WorldTool.RectFromCorners(corners);

        transform.eulerAngles = oldrot;
    }

    public static void SetReverseRuderActive(bool b)
    {
        ReverseRuderActive = b;
        Preferences.SetBool("ReverseRuderActive", b);
    }

    void GotCameraMessage(CameraMessage msg, CameraControl obj)
    {
        if(ReverseRuderActive)
        {
            switch(msg)
            {
                case CameraMessage.BehindEnd:
                rotDir = 1;
                // Mirroring the angle with 360 - z keeps the rudder value unchanged while rotDir
                // flips sign; for example, z of 30 becomes 330, which is -30.
                transform.eulerAngles = new Vector3(0, 0, 360-transform.eulerAngles.z);
                break;

                case CameraMessage.Behind:
                rotDir = -1;
                transform.eulerAngles = new Vector3(0, 0, 360-transform.eulerAngles.z);
                break;
            }
        }
    }

    void touchNotification(MTouch mtouch)
    {
        switch(mtouch.phase)
        {
            case TouchPhase.Moved: 
            {
                if(mtouch.ownerId == MyTouchOwner)
                {
                    Vector2 delta = mtouch.nowPosition - lastTouchPosition;

                    // Both halves of the delta follow a circular drag. Example: a touch on the
                    // left, lower half moving up by 10 with no x change gives (10 + 0) * 0.5 = 5.
                    float angleDelta = ((mtouch.nowPosition.x < myRect.x + myRect.width * 0.5f ? delta.y : -delta.y) +
                        (mtouch.nowPosition.y < myRect.y + myRect.height * 0.5f ? -delta.x : delta.x)) * DragSpeed;

                    Vector3 euler = transform.eulerAngles;

                    float ang = WorldTool.AngleCorrection(euler.z);

                    // Clamp example: an angle of 168 with angleDelta -4 would reach 172, so it is
                    // held at 170.
                    if(ang-angleDelta > MaxWheelAngle)
                        euler.z = MaxWheelAngle;

                    else if(ang-angleDelta<-MaxWheelAngle)
                        euler.z = -MaxWheelAngle;

                    else
                        euler.z = ang - angleDelta;


                    lastTouchPosition = mtouch.nowPosition;

                    // Example: euler.z of -5 with rotDir 1 gives a rudder value of -5 / -170 ≈
                    // 0.029.
                    ruderValue.asFloat = (euler.z / -MaxWheelAngle) * rotDir;
                }
            }
            break;

            case TouchPhase.Began:
            {
                initRect();
                if(!myRect.Contains(mtouch.beganPosition))
                    return;

                if(mtouch.ownerId == MultiTouchControl.NoOwner)
                {
                    mtouch.ownerId = MyTouchOwner;
                    touchBegan(mtouch);
                    Signal.Fire("wheel-tap-begin");
                }
            } break;

            case TouchPhase.Ended:
            case TouchPhase.Canceled:
            {
                // Fires for every ending touch, whether or not this wheel claimed it.
                Signal.Fire("wheel-tap-end");
            }
            break;
        }
    }

    void touchBegan(MTouch mtouch)
    {
        lastTouchPosition = mtouch.nowPosition;
    }
}
