/*
 * Fixes a rope handle to gobB, joints it to gobA's parent rigidbody, and each frame draws a line
 * between both ends. If gobB has an IuseRopeCollider component, it also adds a box collider and
 * stretches it along the rope. Update needs ConnectToGameObjectA to have run first.
 */
using System;
using UnityEngine;

public class FixedRopeTowing : Rope
{ 
    public PhysicMaterial RopeMaterial;
    public float ColliderSize = 0.5f;
    public float ColliderOffset = 4f;

    /// <summary>
    /// Frames to wait before the collider is resized. The 999 default is replaced when a collider
    /// is created.
    /// </summary>
    private int _settleFrames = 999;
    private float _localColliderSize;
    private LineRenderer lr;
    private BoxCollider col;
    private Transform ta;
    private Transform tb;
    private Transform tcol;
    private bool _connected, _activeCollider;
    private float _inverseScale;
    private float _halfColliderOffset;
    private int _frameCount;

    public override void ConnectToGameObjectA()
    {
        FixedJoint fj = gameObject.AddComponent<FixedJoint>();
        // The handle is moved onto gobB before the fixed joint is bound, so the joint holds it at
        // B's position.
        gameObject.transform.position = gobB.transform.position;
        fj.connectedBody = gobB.GetComponent<Rigidbody>();

        Joint j = GetComponent<Joint>();
        j.connectedBody = gobA.GetComponentInParent<Rigidbody>();
        j.connectedAnchor = gobA.transform.localPosition;

        lr = GetComponent<LineRenderer>();
        ta = gobA.transform;
        tb = gobB.transform;
        _connected = true;
        if (gobB.GetComponent<IuseRopeCollider>() != null)
        {
            col = gameObject.AddComponent<BoxCollider>();
            col.material = RopeMaterial;
            tcol = col.transform;
            col.center = Vector3.zero;
            col.isTrigger = false;

            // Collider size and center are in local space, so world sizes are divided by the x
            // scale. For example, a scale of 2 turns a ColliderSize of 0.5 into 0.25.
            _inverseScale = 1f / tcol.transform.localScale.x;
            _halfColliderOffset = ColliderOffset * 0.5f * _inverseScale;
            _localColliderSize = _inverseScale * ColliderSize;
            _activeCollider = true;
            // This waits roughly one second's worth of frames. At a deltaTime of 0.02 that is 50
            // frames.
            _settleFrames = (int)(1f / Time.deltaTime);
        }
    }

    private void Update()
    {
        try
        {
            if (_connected)
            {
                lr.SetPosition(0, ta.position);
                lr.SetPosition(1, tb.position);
            }
            if (_activeCollider)
            {
                if (_frameCount++ > _settleFrames)
                { // otherwise causes vibrations in highspeed
                    transform.LookAt(ta);
                    // With unit scale, a distance of 10 and an offset of 4 give a length of 6 and
                    // a center at z 5. The box then spans z 2 to 8, leaving 2 units free at each
                    // end.
                    float len = (ta.position - tb.position).magnitude - ColliderOffset;
                    float localLength = len * _inverseScale;
                    col.size = new Vector3(_localColliderSize, _localColliderSize, localLength);
                    col.center = new Vector3(0, 0, localLength * 0.5f + _halfColliderOffset);
                }
            }
        }
        catch (Exception)
        {
            // Any exception here, such as an endpoint transform that has been destroyed, removes
            // the whole handle.
            Destroy(gameObject);
        }
    }
}
