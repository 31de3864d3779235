/*
 * Floats a rigidbody by applying buoyancy at several local lift points, each pushed up in
 * proportion to the square of its depth below the water height plus FloatHeight. Forces are
 * recomputed only every few physics steps but applied on every step. Every 5 seconds a coroutine
 * makes the body kinematic and skips buoyancy when the main camera is farther than
 * MaxDistanceToCamera. Child joint objects are detached and renamed at Start and destroyed with
 * the dock.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DockFloat : MonoBehaviour,IisMountpoint {

    public float FloatForce =600;
    public float RandomRange = 1;
    public int FrameSkip =4;
    public float FloatHeight=1.3f;
    public float MaxDistanceToCamera = 50;
    public bool UseAsMountPoint = true;
    public Vector3[] LiftPoints;

    [NonSerialized]
    public Ocean ocean;

    private Rigidbody rbody;
    private bool _accurate = true;
    private int _oceanPullTick = 0;
    private float _depth;
    private Vector3[] _forces;
    private Vector3[] _forcePositions;

    /// <summary>
    /// Shared across instances, so each dock starts its recomputation countdown at a different
    /// step.
    /// </summary>
    private static int _inittick = 0;
    private Quaternion _rot0;

    private List<GameObject> Anchors;

    void Start () {


        _rot0 = transform.rotation;

        if(ocean == null) ocean = WorldTool.FindGameObject("Ocean").GetComponent<Ocean>();
        rbody = GetComponent<Rigidbody>();
        rbody.useGravity = true;

        // Low angular and depenetration velocity limits keep the body from spinning or being
        // pushed out of overlaps abruptly.
        rbody.maxAngularVelocity = 0.1f;
        rbody.maxDepenetrationVelocity = 0.1f;

        Rope.onNotification += Rope_OnNotification;
        StartCoroutine(watch());

        Anchors = new List<GameObject>();

        Joint[] joints =GetComponentsInChildren<Joint>();
        foreach( Joint jt in joints) {
            Anchors.Add(jt.gameObject);
            jt.gameObject.transform.SetParent(null);
            // Example: a joint object "Hook" connected to body "Boat" becomes "Boat+Hook".
            jt.gameObject.name = jt.connectedBody.gameObject.name + "+" + jt.gameObject.name;            
        }

        // Requires a non-zero FrameSkip. With FrameSkip 4, the third dock starts its countdown at
        // 2.
        _oceanPullTick = (_inittick++) %FrameSkip;

        _forces = new Vector3[LiftPoints.Length];
        _forcePositions = new Vector3[LiftPoints.Length];
      
    }
    
    #region IisMountpoint

    public bool UseMountPoint() {
        return UseAsMountPoint;
    }

    public bool IsFloating() {
        return false;
    }

    #endregion

    #region Watcher

    IEnumerator watch () {

        yield return new WaitForSeconds(UnityEngine.Random.value/10+1);
        // Restores the starting rotation once, after a wait of 1 to 1.1 seconds.
        transform.rotation = _rot0;

       while(true) {

            float d = Vector3.Distance(Camera.main.transform.position, transform.position);
            if (d  < MaxDistanceToCamera) {

                _accurate = true;
                rbody.isKinematic = false;

            } else {

                _accurate = false;
                rbody.isKinematic = true;
                
            }

            yield return new WaitForSeconds(5);
        }

    }
    #endregion

    private void OnDestroy () {

        Rope.onNotification -= Rope_OnNotification;

        foreach( GameObject g in Anchors) {
            Destroy(g);
        }
        
    }

    private void Rope_OnNotification (Rope.Message msg,Rope rope) {

        if (rope.gobB != gameObject) return;

        switch (msg) {

            case Rope.Message.prepare:
                break;

            case Rope.Message.unspawn:
                break;

        }
        
    }


    private void FixedUpdate () {

        if(!_accurate) return;

        if (_oceanPullTick <= 0) {

            for (int i=0;i<LiftPoints.Length;i++) {

                Vector3 p = transform.TransformPoint(LiftPoints[i]);
                // Random x jitter of up to RandomRange shifts where the water height is sampled.
                p.x += UnityEngine.Random.Range(-RandomRange,RandomRange);
               
                float y = ocean.GetWaterHeightAtLocation2 (p.x, p.z)+FloatHeight;

                _depth = (y-p.y);
                // Points at or above the target height get zero force and keep their old position,
                // which the loop below skips.
                if (_depth > 0) {

                    _forcePositions[i] = p;
                    _forces[i] = new Vector3(0,Mathf.Pow(_depth,2) * FloatForce,0);                
                }  else {
                    _forces[i] = Vector3.zero;
                }
            }
          
             // Counting down from FrameSkip means a recomputation every FrameSkip+1 steps, five
             // with the default 4.
             _oceanPullTick = FrameSkip;
        } else {
            _oceanPullTick--;
        }
        
       for (int i=0;i<LiftPoints.Length;i++) {
       
            // Stored forces are reapplied on every physics step between recomputations.
            if (_forces[i].y > 0) rbody.AddForceAtPosition (_forces[i],_forcePositions[i]);
       }
        
       
    }


}
