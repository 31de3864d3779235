/*
 * Spawns fender prefabs hanging on a rope from a target body and lets them be dragged along it.
 * The prefab holds a handle body, a line object carrying the first joint, and the fender body with
 * its own joint; Awake finds them and records the fender joint's mass scales and the fender's
 * mass. MoveTo must be called with begin, then move any number of times, then finish. Begin hooks
 * the rope to the handle and lightens the fender, move repositions it and pushes the fender
 * outward, and finish restores the mass and reconnects to the saved target at the last position.
 */
using UnityEngine;

public class Fender : MonoBehaviour {
    public static bool IsActive = true;
    public enum Message { BeginMoving, FinishMoving };
    public enum MoveState { begin, move, finish };
    public delegate void Notification(Message message);
    public static event Notification onNotification;

    /// <summary>
    /// Joint on the line object; its connected body starts as the handle, and CreateAtSurface
    /// reconnects it to the target.
    /// </summary>
    Joint FirstJoint;
    Joint FenderJoint;
    GameObject MyHandle;
    GameObject MyFender;
    GameObject MyLine;
    Rigidbody MyFendersBody;
    float _massScale;
    float _massScaleCon;
    float _massOrig;
    /// <summary>
    /// Connection saved at drag begin; move keeps updating _savLoc, so finish reattaches at the
    /// final spot.
    /// </summary>
    Rigidbody _savTarget;
    Vector3 _savLoc;


    void Awake()
    {
        Collider c = GetComponentInChildren<Collider>();
        MyFender = c.gameObject;
        FirstJoint = GetComponentInChildren<Joint>();
        MyHandle = FirstJoint.connectedBody.gameObject;
        MyLine = FirstJoint.gameObject;
        FenderJoint = MyFender.GetComponent<Joint>();
        MyFendersBody = MyFender.GetComponent<Rigidbody>();

        // Original joint scales and mass are kept so a drag can be undone in
        // OriginalMassScale(true).
        _massScale = FenderJoint.massScale;
        _massScaleCon = FenderJoint.connectedMassScale;
        _massOrig = MyFendersBody.mass;
    }
    void OnDestroy()
    {
      
    }
    void OriginalMassScale(bool original)
    {
        if(original) {
            FenderJoint.massScale = _massScale;
            FenderJoint.connectedMassScale = _massScaleCon;

            MyFendersBody.mass = _massOrig;
        } else {
            FenderJoint.massScale = 1;
            FenderJoint.connectedMassScale = 1;

            MyFendersBody.mass = 0.5f;
        }

    }
    public static void EmitNotification(Message msg)
    {
        if (onNotification != null)
        {
            onNotification(msg);
        }
    }


    public static GameObject CreateAtSurface(string name, Vector3 pos, float radius, float ropeLength, GameObject target)
    {
        // With fenders globally disabled, nothing is created and the caller gets null.
        if(!IsActive)
            return null;

        Vector3 targetCoordinates;
        Vector3 closestPointOnSurface = Vector3.zero;
        Vector3 origin;
        GameObject fender = null;
        Collider c = target.GetComponentInChildren<Collider>();
        Rigidbody targetsBody = target.GetComponent<Rigidbody>();

        // pos is in the target's local space; the closest collider point gives the horizontal
        // placement, while the requested height pos.y is kept.
        closestPointOnSurface = c.ClosestPoint(target.transform.TransformPoint(pos));
        targetCoordinates = target.transform.InverseTransformPoint(closestPointOnSurface);
        origin = new Vector3(targetCoordinates.x, pos.y, targetCoordinates.z);

        fender = GameObject.Instantiate(Resources.Load<GameObject>("DynamicPrefabs/" + name));
        Collider fc = fender.GetComponentInChildren<Collider>();
        fc.contactOffset = 0.02f;
        Fender fi = fender.GetComponent<Fender>();

        // Only the fender's x and z are scaled by radius; its height stays as in the prefab.
        fi.MyFender.transform.localScale = new Vector3(fi.MyFender.transform.localScale.x * radius,fi.MyFender.transform.localScale.y,fi.MyFender.transform.localScale.z * radius);
        fi.transform.SetParent(target.transform);
        fi.transform.localPosition = origin;
        fi.transform.localRotation = Quaternion.identity;
        fi.MyHandle.transform.localPosition = Vector3.zero;
        fi.FirstJoint.connectedBody = targetsBody;
        fi.FirstJoint.connectedAnchor = origin;
        // The rope hangs ropeLength above in the line's local space, and the line renderer's
        // second point is set to match.
        fi.FirstJoint.anchor = new Vector3(0, ropeLength, 0);
        LineRenderer lr = fi.MyLine.GetComponent<LineRenderer>();
        lr.SetPosition(1,fi.FirstJoint.anchor);

        return fender;
    }


    public static void MoveTo(MoveState state, GameObject fender, Vector3 pos,GameObject target,bool ignoreCollider = false)
    {
        Vector3 origin = Vector3.zero;
        Vector3 targetPoint;
        Vector3 targetCoordinates;
        Fender fi = fender.GetComponent<Fender>();

        switch (state)
        {
            case MoveState.begin:
                fi.OriginalMassScale(false);
                fi._savTarget = fi.FirstJoint.connectedBody;
                fi._savLoc = fi.FirstJoint.connectedAnchor;
                // During a drag, the rope hangs from the fender's own handle at its origin rather
                // than from the target.
                fi.FirstJoint.connectedBody = fi.MyHandle.GetComponent<Rigidbody>() ;
                fi.FirstJoint.connectedAnchor = Vector3.zero;
                break;
            case MoveState.move:
                // With ignoreCollider, pos is used directly as the local position; otherwise it is
                // projected onto the collider as in CreateAtSurface.
                if (ignoreCollider) {
                    origin = pos;
                    targetPoint = target.transform.TransformPoint(origin);
                } else {
                    Collider c = target.GetComponentInChildren<Collider>();
                    targetPoint = c.ClosestPoint(target.transform.TransformPoint(pos));
                    targetCoordinates = target.transform.InverseTransformPoint(targetPoint);
                    origin = new Vector3(targetCoordinates.x, pos.y, targetCoordinates.z);
                }
                // The push points from the target centre toward the point plus straight up, scaled
                // by mass times 40; with the drag mass of 0.5 that factor is 20.
                fi.MyFendersBody.AddForce(((targetPoint-target.transform.position).normalized+Vector3.up)*fi.MyFendersBody.mass*40.0f);
                fi.transform.localPosition = origin;
                fi._savLoc = origin;
                break;
            case MoveState.finish:
                fi.OriginalMassScale(true);
                // Zeroing the fender body's velocity removes motion gained while dragging before
                // it is reconnected.
                fi.MyFender.GetComponent<Rigidbody>().velocity = Vector3.zero;
                fi.FirstJoint.connectedBody = fi._savTarget ;
                fi.FirstJoint.connectedAnchor = fi._savLoc ;
                fi.FirstJoint.anchor = fi.FirstJoint.anchor *2.0f;
                fi.FirstJoint.anchor = fi.FirstJoint.anchor /2.0f;
                fi.transform.localPosition = fi._savLoc;
                fi.MyHandle.transform.localPosition = Vector3.zero;
                break;
        }

    }
    public static void Remove( GameObject f )
    {
        GameObject.Destroy(f);
    }
}
