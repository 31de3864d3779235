/*
 * Makes a bollard selectable by touch or click and supplies its anchor point to ropes that end at
 * it. Touch events from MultiTouchControl arrive in touchNotification. On Began, the bollard
 * claims an unowned touch whose ray hit its own collider, then releases ownership while
 * remembering that the touch is pending. On Ended, if the touch is still unowned, it selects
 * itself through UISelection. Rope notifications are handled only for ropes whose second object is
 * this bollard.
 */
using UnityEngine;

// Respond to touch/click
public class BollardTouch : MonoBehaviour, IisMountpoint
{
    /// <summary>
    /// Set while a touch that began on this bollard is still down; a Canceled phase, or a new touch
    /// that is not its own, clears it.
    /// </summary>
    bool isPending = false;  // touch is pending
    int MyTouchOwner;
    public bool UseAsMountPoint=true;

    public Vector3 AnchorPoint;

    void Start()
    {
        MyTouchOwner = MultiTouchControl.GetNextOwnerId();
        // Both subscriptions are to static events, so OnDestroy removes them to stop callbacks
        // reaching a destroyed object.
        MultiTouchControl.onNotification += touchNotification;

        Rope.onNotification += Rope_OnNotification;

    }

    void Rope_OnNotification(Rope.Message msg, Rope rope)
    {
        if (rope.gobB != gameObject)
        {
            return;
        }
        switch (msg)
        {
            case Rope.Message.prepare:
                // we are the target 
                rope.OffsetAnchorOnB = AnchorPoint;
                break;

            case Rope.Message.unspawn:
                break;
        }
    }
    public bool IsFloating()
    {
        return false;
    }

    public void HasBeenSelected()
    {

        if (!LineManager.instance.InWorldLineSpawn)
        {
            return;
        }
        // Highlight size follows the bollard's world x scale; for example, a lossyScale.x of 2
        // gives 3.
        Hilite.ShowAt(transform, transform.lossyScale.x*1.5f);
    }
    public void HasBeenDeselected() {
    }

    void OnDestroy()
    {
        MultiTouchControl.onNotification -= touchNotification;
        Rope.onNotification -= Rope_OnNotification;
    }
    void touchNotification(MTouch mtouch)
    {
        switch (mtouch.phase)
        {
            case TouchPhase.Began:
                if (isPending)
                {
                    return;
                }
                checkTouchMe(mtouch);

                // this one is for me ?
                if ( mtouch.ownerId == MyTouchOwner )
                {
                    isPending = true;
                    // Ownership is handed back so other listeners can still claim the touch; Ended
                    // selects only if it is still unowned by then.
                    mtouch.ownerId = MultiTouchControl.NoOwner;
                }
                else
                {
                    isPending = false;
                }
                break;

            case TouchPhase.Ended:
                if ( isPending && mtouch.ownerId == MultiTouchControl.NoOwner )
                {
                    UISelection.Select(this, mtouch.hit);
                    isPending = false;
                }
                break;

            case TouchPhase.Canceled:
                isPending = false;
                break;
        }
    }

    void checkTouchMe(MTouch mt)
    {
        // A touch that hit nothing, or already has an owner id above NoOwner, is left alone.
        if (!mt.didHitSomething || mt.ownerId > MultiTouchControl.NoOwner)
        {
            return;
        }
        if (gameObject == mt.hit.collider.gameObject) {
            mt.ownerId = MyTouchOwner;
        }
    }

    public bool UseMountPoint()
    {
        return UseAsMountPoint;
    }
}
