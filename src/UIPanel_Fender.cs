/*
 * Lets the user drag the player's fenders on a top view of the boat. Each fender gets two sprites:
 * a half-size one showing where the fender is and a full-size one the finger drags. On release,
 * the drag target is mapped onto the boat, passed through GetInterpolatedFenderPosition and mapped
 * back. A UIFender coroutine then moves the real fender there step by step while the half-size
 * sprite follows. Touch handling is subscribed only while the panel is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel_Fender : UIPanel_BoatTop {
    public float scale = 300f;
    public float xyRatio=0.3f;
    public float yOffset=0.2f;
    public float size = 1f;
    private List<UIFender> uifs;
    /// <summary>
    /// When set, the sprites are destroyed and rebuilt on every activation.
    /// </summary>
    public bool FreshCleanDebug=false;
    private int MyTouchOwner;

    protected override void SetupContent() {
        // Touch owner id taken once, on first setup, and used to claim touches.
        MyTouchOwner = MultiTouchControl.GetNextOwnerId();
        base.SetupContent();
    }
    protected override void HasBeenActivated() {
        base.HasBeenActivated();
        MultiTouchControl.onNotification += touchNotification;
        if (FreshCleanDebug) _clean();                
        // Sprites are built on first activation and again after _clean has set the list to null.
        if (uifs == null) {
            uifs = new List<UIFender>();
            foreach (FenderInfo fi in Player.GetFenders()) {
                UIFender uif = new UIFender();
                uif.fenderInfo = fi;
                uifs.Add(uif);
                uif.uiObj = _createFenderSprite(uif, 0.5f);
                uif.uiDrag = _createFenderSprite(uif, 1f);
            }
        }
    }
    private void _clean() {
        if (uifs == null) return;
        foreach (UIFender uif in uifs) {
            Destroy(uif.uiObj);
            Destroy(uif.uiDrag);
        }
        uifs = null;
    }
    private GameObject _createFenderSprite(UIFender uif, float resize=1f) {
        var prefab = Resources.Load<GameObject>("DynamicPrefabs/UIFenderDrag");
        GameObject gObj = Instantiate(prefab);
        gObj.transform.SetParent(this.transform);
        // The fender's local position is divided per axis by the point's PositionScale before
        // lookup; sprite size is resize × size × fender radius.
        Vector3 pos = new Vector3(uif.fenderInfo.localPosition.x / uif.fenderInfo.fenderPoint.PositionScale.x,
                                  uif.fenderInfo.localPosition.y / uif.fenderInfo.fenderPoint.PositionScale.y,
                                  uif.fenderInfo.localPosition.z / uif.fenderInfo.fenderPoint.PositionScale.z);
        Vector3 mpos = uif.fenderInfo.objectFloat.GetInterpolatedFenderPosition(pos);
        _setPosition(mpos, gObj);
        gObj.transform.localScale = new Vector3(resize * size * uif.fenderInfo.fenderPoint.Radius, resize * size * uif.fenderInfo.fenderPoint.Radius, 1);
        return gObj;
    }
    private void _setPosition(Vector3 pos, GameObject gob) { 
        gob.transform.localPosition = transformPointOnBoatToPanelPosition(pos);
   }
    /// <summary>
    /// Boat (x, y, z) maps to panel (scale·x, scale·(z+yOffset)/xyRatio, y), so boat height rides
    /// along in panel z. Example with defaults: (0.5, 0, 1.0) gives (150, 1200, 0).
    /// </summary>
    public Vector3 transformPointOnBoatToPanelPosition(Vector3 pos) {
        return new Vector3(scale * pos.x, scale * (pos.z + yOffset) / xyRatio, pos.y);
    }
    /// <summary>
    /// Inverse of the above for x and z, with height given separately: panel (150, 1200) gives x
    /// 0.5 and z 1200/300×0.3−0.2 = 1.0.
    /// </summary>
    public Vector3 transformPanelPositionToPointOnBoat(Vector3 pos, float y=0f) {
        return new Vector3(pos.x/scale, y, pos.y/scale*xyRatio - yOffset);
    }
    protected override void WillResign() {
        MultiTouchControl.onNotification -= touchNotification;
        // Leaving the panel brings the sticky panels back.
        ShowStickies();
    }
    void OnDestroy() {
    }
    private void touchNotification(MTouch mtouch) {
        // DestroyFenders may have cleaned the sprites while the panel is open.
        if (uifs == null) return;
        switch (mtouch.phase) {
        case TouchPhase.Moved:
            // Only touches claimed by this panel on Began move a sprite, and only the one bound to
            // that finger.
            if (mtouch.ownerId == MyTouchOwner) {
                foreach (UIFender uif in uifs) {
                    if (uif.myTouch == mtouch.fingerId) {
                        Vector3 diff = mtouch.nowPositionCorrected() - mtouch.lastPositionCorrected();
                        uif.uiDrag.transform.localPosition += diff;
                        uif.destPos = uif.uiDrag.transform.localPosition;
                        Debug.Log("uif.destPos " + uif.destPos);
                        break;
                    }
                }
            }
            break;
        case TouchPhase.Began:
            foreach (UIFender uif in uifs) {
                uif.rectTransform = uif.uiDrag.GetComponent<RectTransform>();
                Vector3[] corners = new Vector3[4];
                uif.rectTransform.GetWorldCorners(corners);
                // The first drag sprite whose world rectangle holds the start point claims the
                // touch; Began is blocked from further use whether or not a sprite was hit.
                if (WorldTool.RectFromCorners(corners).Contains(mtouch.beganPosition)) {
                    mtouch.ownerId = MyTouchOwner;
                    uif.myTouch = mtouch.fingerId;
                    break;
                }
            }
            mtouch.blockFurtherUse();
            break;
        case TouchPhase.Ended:
        case TouchPhase.Canceled:
            foreach (UIFender uif in uifs) {
                if (uif.myTouch == mtouch.fingerId) {
                    uif.myTouch = -1;
                    // The released position goes to boat space, through
                    // GetInterpolatedFenderPosition and back, so destPos and the drag sprite both
                    // take that result.
                    uif.destPos = transformPointOnBoatToPanelPosition(uif.fenderInfo.objectFloat.GetInterpolatedFenderPosition(transformPanelPositionToPointOnBoat(uif.destPos, 0f)));
                    uif.uiDrag.transform.localPosition = uif.destPos;
                    uif.move(this);
                }
            }
            break;
        }
    }
    private void touchBegan(MTouch mtouch) {
    }
    protected override void GotBoatMessage(BoatMessage msg, BoatFloat obj) {
        switch (msg) {
        case BoatMessage.Forward:
            break;
        case BoatMessage.Backward:
            break;
        case BoatMessage.DestroyFenders:
            _clean();
            break;
        }
    }
}

class UIFender {
    public bool isDragging=false;
    public FenderInfo fenderInfo;
    public GameObject uiObj;
    public GameObject uiDrag;
    public int myTouch = -1;
    public Vector3 destPos;
    public Vector3 currPos;
    public RectTransform rectTransform;
    /// <summary>
    /// Shared by all fenders: BeginMoving fires when the first starts moving, FinishMoving 3 s
    /// after the last one ends.
    /// </summary>
    private static int _movingCount = 0;

    /// <summary>
    /// isDragging keeps one drag coroutine per fender; it runs on the AppControl instance, so
    /// hiding the panel doesn't stop it.
    /// </summary>
    public void move(UIPanel_Fender panel) {
        if (isDragging) return;
        isDragging = true;
        AppControl.Instance().StartCoroutine(drag(panel));
    }

    IEnumerator drag(UIPanel_Fender panel) {
        float speed = 1.2f;
        if ((currPos - uiObj.transform.localPosition).magnitude > 1) {          // In case panel was hidden and re-opened
            currPos = uiObj.transform.localPosition;
        }
        // Gravity stays off during the move and is restored only when the loop finishes without an
        // exception.
        Rigidbody rb = fenderInfo.fenderObject.GetComponent<Rigidbody>();
        rb.useGravity = false;
        bool loop = true;
        bool _ok = true;
        if (_movingCount == 0) Fender.EmitNotification(Fender.Message.BeginMoving);
        _movingCount++;
        fenderInfo.objectFloat.MoveFenderTo(Fender.MoveState.begin, fenderInfo.gameObject, Vector3.zero, false);
        do {
            Vector3 dpos = destPos - currPos;
            float dv = dpos.magnitude;
            // Steps 1.2 units per 0.05 s toward destPos; once closer than 3 the step shrinks 5%
            // each time, and within 1 unit it snaps and ends. Example: 10 units away takes 9
            // steps.
            if (dv > 1) {
                currPos += dpos.normalized * speed;
            } else {
                currPos = destPos;
                loop = false;
            }
            // currPos.z carries the boat height back as y.
            Vector3 mpos = panel.transformPanelPositionToPointOnBoat(currPos, currPos.z);
            fenderInfo.objectFloat.MoveFenderTo(Fender.MoveState.move, fenderInfo.gameObject, mpos, true);
            fenderInfo.objectFloat.UpdateFenderInfo(fenderInfo);
            yield return new WaitForSeconds(0.05f);
            try {
                Vector3 pos = new Vector3(  fenderInfo.localPosition.x / fenderInfo.fenderPoint.PositionScale.x,
                                            fenderInfo.localPosition.y / fenderInfo.fenderPoint.PositionScale.y,
                                            fenderInfo.localPosition.z / fenderInfo.fenderPoint.PositionScale.z);

                uiObj.transform.localPosition 	= panel.transformPointOnBoatToPanelPosition(pos);
            } catch (System.Exception) {
                loop = false;
                _ok = false;
            }
            if (dv < 3) speed *= 0.95f;
        } while (loop);
        fenderInfo.objectFloat.MoveFenderTo(Fender.MoveState.finish, fenderInfo.gameObject, Vector3.zero, false);
        if (_ok) {
            uiObj.transform.localPosition = uiDrag.transform.localPosition;
            rb.useGravity = true;
            isDragging = false;
        }
        yield return new WaitForSeconds(3f);
        _movingCount--;
        if (_movingCount == 0) Fender.EmitNotification(Fender.Message.FinishMoving);
    }
}
