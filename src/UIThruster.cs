/*
 * Drives one boat thruster from a port/starboard button pair. Feature notifications show or hide
 * the whole object according to the "thrusters" feature. While the object is enabled, multitouch
 * notifications claim an unowned touch that begins inside the control's rect and pick a side by
 * which half it began in. A touch that began inside clears both sides when it ends. _state then
 * tints the buttons and passes the result to the player's BoatFloat.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public enum BoatThrusterType
{
    Bow,
    Stern
}


public class UIThruster : MonoBehaviour
{
    public BoatThrusterType type;
    public RawImage ButtonPort;
    public RawImage ButtonStarboard;
    bool pressedPort, pressedStarboard;
    int MyTouchOwner = 0;
    public float LowLightAlpha = 0.8f;

    // Use this for initialization
    void Start()
    {
        // Feature notifications are subscribed in Start and OnDestroy, not OnEnable, so they still
        // arrive after _check deactivates this object and can bring it back.
        MyTouchOwner = MultiTouchControl.GetNextOwnerId();
        FeatureManager.onNotification += FeatureManager_OnNotification;
    }

    void OnDestroy()
    {
        FeatureManager.onNotification -= FeatureManager_OnNotification;
    }

    void FeatureManager_OnNotification(FeatureManager.Message msg, Feature feature)
    {
        switch(msg)
        {
            case FeatureManager.Message.FeatureChanged:
            if(feature.name == "thrusters")
                _check();
            break;

            case FeatureManager.Message.AllReady:
            _check();
            break;
        }
    }

    void _check()
    {
        bool v = FeatureManager.GetFeatureByName("thrusters").IsActiveOrSuper();
        gameObject.SetActive(v);
    }

    private void OnEnable()
    {
        MultiTouchControl.onNotification += MultiTouchControl_OnNotification;
    }

    private void OnDisable()
    {
        MultiTouchControl.onNotification -= MultiTouchControl_OnNotification;
    }

    void MultiTouchControl_OnNotification(MTouch mtouch)
    {
        switch(mtouch.phase)
        {
            case TouchPhase.Began:
            {
                Rect myRect = _getRect();
                if(!myRect.Contains(mtouch.beganPosition))
                    return;

                if(mtouch.ownerId == MultiTouchControl.NoOwner)
                {
                    pressedPort = pressedStarboard = false;
                    // Setting the owner id marks the touch as taken, so handlers that require
                    // NoOwner, like this one and UIWheel, ignore it afterwards.
                    mtouch.ownerId = MyTouchOwner;
                    // A touch left of the rect's center is port; one exactly on or right of the
                    // center counts as starboard.
                    bool port = mtouch.beganPosition.x < myRect.center.x;
                    if(port)
                    {
                        if(!pressedStarboard)
                            pressedPort = true;
                    }
                    else if(!pressedPort)
                    {
                        pressedStarboard = true;
                    }

                    _state();
                }
            }
            break;

            case TouchPhase.Ended:
            case TouchPhase.Canceled:
            {
                Rect myRect = _getRect();
                // A release is matched by where the touch began, not by owner id, so any touch
                // that started inside the rect clears both sides.
                if(myRect.Contains(mtouch.beganPosition))
                {
                    pressedPort = pressedStarboard = false;
                    _state();
                }
            }
            break;
        }
    }

    void _state()
    {
        // The pressed side draws at full alpha and the other at LowLightAlpha, which is 0.8 by
        // default.
        ButtonPort.color = new Color(1, 1, 1, pressedPort ? 1:LowLightAlpha);
        ButtonStarboard.color = new Color(1, 1, 1, pressedStarboard ? 1:LowLightAlpha);
        BoatFloat bf = Player.GetBoatFloat();
        // Direction is 1 for port and -1 otherwise; with neither side pressed the active flag is
        // false and -1 is passed along.
        bf.SetThrusterActive(type, pressedPort || pressedStarboard, pressedPort ? 1 : -1);
    }

    Rect _getRect()
    {
        RectTransform rt = GetComponent<RectTransform>();
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        return WorldTool.RectFromCorners(corners);
    }
}
