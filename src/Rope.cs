/*
 * Base rope that keeps a static registry of spawned ropes and raises a static onNotification event
 * at each stage. Create loads a prefab chosen by owner and sets its ends and length, then starts
 * the virtual connect chain and registers the rope. After A is connected, player ropes move to B
 * in a coroutine and get a numbered annotation. Scene ropes connect to B at once. Ending a
 * connection with SetIsConnecting(false) leads to OnHasConnectedToB, which may adapt the length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Rope : MonoBehaviour
{
    public AnnotationClamp annoClamp;

    /// <summary>
    /// One list shared by all ropes, created lazily by the spawnedRopes getter.
    /// </summary>
    private static List<Rope> _spawnedRopes;
    public static List<Rope> spawnedRopes
    {
        get
        {
            if (_spawnedRopes == null)
            {
                _spawnedRopes = new List<Rope>();
            }
            return _spawnedRopes;
        }
    }
    public static void RemoveAllSpawned()
    {
        // DestroyAll is passed false so that no rope is removed from the list during this foreach,
        // which would break the enumeration. The list is cleared once afterwards.
        foreach (Rope r in spawnedRopes)
        {
            r.DestroyAll(false);
        }
        _spawnedRopes.Clear();
    }

    /// <summary>
    /// SetLength adds this slack to the measured distance. For example, 5 becomes 5.66.
    /// </summary>
    public float AddToLength = 0.66f;
    public float ConnectGiveUpAfterSeconds = 15f;

    public delegate void RopeNotification(Message msg, Rope rope);
    public enum Message { prepare, spawned, unspawn, removed, lengthChanged, adaptBegin, adaptTooHard, adaptFailed, adaptOk, connectingBegin, connectingDone, connectingFailed }
    public enum Owner { Player, Scene }

    public static event RopeNotification onNotification;

    [System.NonSerialized]
    public string guid;
    [System.NonSerialized]
    public int labelId;

    public GameObject gobA;
    public GameObject gobB;
    public Rigidbody rBodyA;
    public Rigidbody rBodyB;
    public float DesiredLength;
    public Vector3 OffsetAnchorOnA;
    public Vector3 OffsetAnchorOnB;
    public Owner owner;
    public float Length { get; protected set; }
    public float LengthMeter { get { return WorldTool.Length_WorldToReal(Length); } }
    public bool isConnecting { get; protected set; }
    [System.NonSerialized]
    public bool RestoreMode;

    /// <summary>
    /// A 1-based number among player ropes, or 0 for scene ropes, kept by _renumber.
    /// </summary>
    private int _userIdx = 0;

    protected Coroutine _mover = null;
    protected bool _cancelConnecting;

    /// <summary>
    /// Returns null if a rope from a to b already exists or the ends are more than MaxLength apart.
    /// FindRope checks the ordered pair, so a rope from b to a does not block this one.
    /// </summary>
    public static Rope Create(GameObject a, GameObject b, Owner anOwner, string guid=null, float desiredLength=0, bool restoreMode=false)
    { 
        if (FindRope(a, b))
        {
            Debug.Log("Will not create rope again - exists!");
            return null;
        }

        float distance = (a.transform.position - b.transform.position).magnitude;
        if (distance > MaxLength)
        {
            Debug.Log("Not creating Rope. Distance to long: " + distance);
            return null;
        }
        var prefab = Resources.Load<GameObject>("DynamicPrefabs/" + (anOwner == Owner.Player ? "RopeHandle" : "RopeHandleFixed"));
        GameObject go = Instantiate(prefab);
        // The new handle starts one unit above a.
        go.transform.position = a.transform.position + new Vector3(0, 1f, 0);

        // register rope
        var rope = go.GetComponent<Rope>();
        rope.DesiredLength = desiredLength;
        rope.RestoreMode = restoreMode;
        // A new GUID is made only when none is passed in, for example when a rope is not being
        // restored.
        rope.guid = guid != null ? guid : Numbers.MakeGUID("-");
        rope.SetLength(distance);
        rope.gobA = a;
        rope.gobB = b;
        rope.owner = anOwner;

        // Prepare listeners see the ends and length set, before any connection or registration.
        if (onNotification != null)
        {
            onNotification(Message.prepare, rope);
        }

        rope.ConnectToGameObjectA();

        AddToList(rope);

        if (onNotification!=null)
        {
            onNotification.Invoke(Message.spawned, rope);
        }

        return rope;
    }
    public virtual float GetTensionForce()
    {
        return 0;
    }
    private static float MaxLength=20f;

    private static void AddToList(Rope r)
    {
        spawnedRopes.Add(r);
        // Scene ropes always get 0, so only a change in player ropes needs a renumber.
        if (r.owner == Owner.Player) { _renumber(); }
    }
    private static  void RemoveFromList(Rope r)
    {
        spawnedRopes.Remove(r);
        if (r.owner == Owner.Player) { _renumber(); }
    }

    /// <summary>
    /// For a list of Player, Scene, Player, this assigns 1, 0 and 2.
    /// </summary>
    private static void _renumber()
    {
        int idx = 1;
        foreach (var r in _spawnedRopes)
        {
            if (r.owner == Owner.Player)
            {
                r._userIdx = idx++;
            }
            else {
                r._userIdx = 0;
            }
        }
    }
    public static Rope FindRope(GameObject a, GameObject b)
    {
        foreach (Rope r in spawnedRopes)
        {
            if (a == r.gobA && b == r.gobB)
            {
                return r;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns an IEnumerator rather than an IEnumerable, so callers step it with MoveNext and
    /// Current instead of foreach.
    /// </summary>
    public static IEnumerator<Rope> IterateRopesForOwner(Owner anOwner) {
        foreach (Rope r in spawnedRopes)
        { 
            if (anOwner == r.owner)
            {
                yield return r;
            }
        }
    }

    protected void OnHasConnectedToA()
    {
        if (owner == Owner.Player)
        {
            MoveToAndConnectToGameObjectB();
            Transform tr = GetAnnotationTransform();
            if (tr != null) {
                annoClamp = Annotation.instance.ClampToTransform(tr, Annotation.ObjectType.Cube);
                // The annotation label reads the current index each time, so renumbering shows up
                // in it.
                annoClamp.SetLabelCallback(GetIndexAsString);
            }
        }
        else
        {
            ConnectToGameObjectB();
        }
    }

    /// <summary>
    /// DesiredLength and LengthMeter are both real-world meters. For example, a desired 8 against a
    /// current 6 adapts by +2 at A.
    /// </summary>
    protected void OnHasConnectedToB()
    {
        if (DesiredLength > 0)
        {
            RestoreMode = true;
            AdaptLengthMeterAtA(DesiredLength - LengthMeter);
        }
    }
    public virtual float GetAdaptMood()
    {
        return 0;
    }
    public virtual void SetLength(float len) {
        Length = len + AddToLength;
    }
    public virtual void SetThickness(float v)
    {

    }
    public virtual void AdaptLengthMeterAtB(float add)
    {

    }
    public virtual void AdaptLengthMeterAtA(float add)
    {

    }
    public virtual float GetTowForce()
    {
        return 0;
    }

    protected void SendNotification(Message message)
    {
        if (onNotification!=null)
        {
            onNotification(message, this);
        }
    }

    public int GetIndex()
    {
        return _userIdx;
    }
    public string GetIndexAsString()
    {
        return GetIndex().ToString();
    }
    /// <summary>
    /// The order is: unspawn, while the rope is still listed; unclamp; stop any mover; unregister
    /// if autoremove is set; removed; then Delete.
    /// </summary>
    public void DestroyAll(bool autoremove=true)
    {
       SendNotification(Message.unspawn);

        if (annoClamp!=null) {
            Annotation.instance.UnclampFromTransform(gobB.transform); 
           }

        if (_mover != null)
        {
            StopCoroutine(_mover);
        }

        if (autoremove)
        {
            RemoveFromList(this);
        }
        SendNotification(Message.removed);
        Delete();
    }
    public virtual void UnmountAndDestroy()
    {
    }

    /// <summary>
    /// Destroys both the handle object and this component.
    /// </summary>
    protected virtual void Delete()
    {
        Destroy(gameObject);
        Destroy(this);
    }

    public virtual Transform GetAnnotationTransform() { return null; }

    public virtual void ConnectToGameObjectB()
    {

    }
    /// <summary>
    /// Moves the joint's far end from the free handle onto gobB's mount point. It zeroes the old
    /// body's velocity first, then parents the handle under gobB and makes it kinematic so it rides
    /// along. If no body is found, the joint is left as it was.
    /// </summary>
    protected virtual void ReplaceHandleToObjectB(Joint joint)
    {
        Vector3 pos;
        if (WorldTool.GetMountPointOnBodyForChild(gobB, out pos, out rBodyB))
        {
            joint.connectedBody.velocity = Vector3.zero;
            joint.connectedBody = rBodyB;
            joint.connectedAnchor = pos + OffsetAnchorOnB;

            transform.SetParent(gobB.transform);
            transform.localPosition = OffsetAnchorOnB;
            GetComponent<Rigidbody>().isKinematic = true;
        }
        else
        {
            Debug.LogWarning("cannot find RigidBody for gobB");
        }
    }
    /// <summary>
    /// The reverse of ReplaceHandleToObjectB: unparents the handle, binds the joint to the handle's
    /// own body at a zero anchor, and lets physics move it again.
    /// </summary>
    protected virtual void ReplaceObjectBToHandle(Joint joint)
    {
        transform.SetParent(null);
        joint.connectedBody = GetComponent<Rigidbody>();
        GetComponent<Rigidbody>().isKinematic = false;
        joint.connectedAnchor = new Vector3(0, 0, 0);
    }

    public virtual void ConnectToGameObjectA()
    {
        OnHasConnectedToA();
    }
    public virtual void DisconnectFromGameObjectB()
    {
    }

    public void BreakAndDisconnect()
    {
    }

    public void MoveToAndConnectToGameObjectB()
    {
        // Stops any running mover so that only one move coroutine runs at a time.
        if (_mover != null) { StopCoroutine(_mover); }
        _mover = StartCoroutine(_MoveToAndConnectToGameObjectB());
    }
    protected virtual IEnumerator _MoveToAndConnectToGameObjectB()
    {
        return null;
    }

    public virtual void CancelConnecting()
    {
        // Only sets a flag, which is read when SetIsConnecting(false) is later called.
        _cancelConnecting = true;
    }
    /// <summary>
    /// A true value sends connectingBegin. False with the cancel flag set sends connectingFailed
    /// and skips OnHasConnectedToB. Otherwise false sends connectingDone and then runs
    /// OnHasConnectedToB.
    /// </summary>
    protected void SetIsConnecting(bool b)
    {        
        isConnecting = b;
        if (!b && _cancelConnecting)
        {
            SendNotification(Message.connectingFailed);
        }
        else {
            SendNotification(b ? Message.connectingBegin : Message.connectingDone);
            if (!b)
            {
                OnHasConnectedToB();
            }
        }
    }
}
