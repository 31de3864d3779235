/*
 * Builds and drives a rope made of jointed segment objects strung between the body on this object
 * (end B, segment index 0) and gobA (end A, the last index), drawn by a LineRenderer through
 * points. ConnectToGameObjectA starts _create, which inserts segments at index 0 while _connectToA
 * throws the last segment onto A and hinges it there. _MoveToAndConnectToGameObjectB then throws
 * the handle to B, paying out segments if it falls back. SlowUpdate keeps a cache of the interior
 * segments, setting their mass from joint load and applying gravity through ConstantForces, so
 * every change to the segment array drops that cache through ResetUpdateParts. _adaptLength
 * lengthens by inserting at index 0, or shortens by towing interior segments one by one toward an
 * end and cutting the pulled-in run out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class SegmentedRope: Rope
{
    /// <summary>
    /// Hard cap on segments: InsertSegmentAt0 refuses to add beyond it, and numberOfSegments clamps
    /// the starting count to it.
    /// </summary>
    public int MaxNumberOfSegments = 30;
    /// <summary>
    /// World length of one segment, used for Length, joint anchor offsets and collider height;
    /// AdaptingGiveUpForce is the joint load that makes shortening cut at once, AdaptingTowTimeout
    /// the fail-counter limit, ThrowingForce the push when throwing an end, and
    /// AddSegmentsIfConnectBFailsDistance how far the handle may fall back before a segment is paid
    /// out.
    /// </summary>
    public float LengthPerSegement = 1,
    AdaptingGiveUpForce = 250,
    AdaptingTowTimeout = 10,
    ThrowingForce = 100,
    AddSegmentsIfConnectBFailsDistance = 0.5f;
    /// <summary>
    /// Seconds between segment inserts while the handle is thrown toward B.
    /// </summary>
    public int WaitAfterInsert=3;
    /// <summary>
    /// TowingForce caps the ramp of the shortening tow force and TowingIncrease is its start and
    /// step; the Mass values set how SlowUpdate scales segment mass from joint load; the drag
    /// values mark untowed and towed segments; AdaptFrameLength is the shortening step in seconds
    /// and DistanceZeroRange the band in which the end distance counts as unchanged.
    /// </summary>
    public float TowingForce = 150,
                TowingIncrease = 10,
                MassGrowFactor = 0.25f,
                MassGrowOffset,
                MassMinimum = 1,
                MassMaximum = 5,
                MassDragStandard = 0.5f,
                MassDragTowing = 5,
                AdaptFrameLength = 0.1f,
                DistanceZeroRange = 0.1f;

    /// <summary>
    /// Prefab instantiated for each segment; InsertSegmentAt0 reads its Rigidbody, Joint and
    /// CapsuleCollider.
    /// </summary>
    public GameObject SegmentObject;

    /// <summary>
    /// How far from the A end shortening at A starts towing: the first towed cache entry is the
    /// cache length minus this minus one.
    /// </summary>
    public int TowIdxOffsetA = 2;

    /// <summary>
    /// Index 0 is jointed to the handle body at end B, each later segment is jointed to the one
    /// before it, and the last one hangs on jointOnA at end A.
    /// </summary>
    protected GameObject[] segments;
    /// <summary>
    /// Line renderer path, one entry longer than segments: the segment transforms followed by gobA.
    /// </summary>
    Transform[] points;

    /// <summary>
    /// Downward acceleration applied per unit mass to interior segments by SlowUpdate, cut to a
    /// fifth below y = 0.
    /// </summary>
    public float Gravity = 4;
    protected LineRenderer linerenderer;
    /// <summary>
    /// Hinge on A's rigidbody holding the A-end segment; null until CreateJointOnA builds it.
    /// </summary>
    private Joint jointOnA;
    /// <summary>
    /// ForcePerMass is the latest mass target from joint load; ForcePerMassIntegrated is its
    /// smoothed value, reported as tension.
    /// </summary>
    float ForcePerMass, ForcePerMassIntegrated;

    public override void SetLength(float len)
    {
        base.SetLength(len);
    }

    /// <summary>
    /// Stops any build in progress and restarts it; _create returns at once if segments already
    /// exist.
    /// </summary>
    public override void ConnectToGameObjectA()
    {
        linerenderer = GetComponent<LineRenderer>();
        StopCoroutine("_connectToA");
        StopCoroutine("_create");
        StartCoroutine("_create");
    }

    /// <summary>
    /// Cached parts of one interior segment for SlowUpdate and towing; entry i belongs to
    /// segments[i + 1].
    /// </summary>
    private struct UpdateParts
    {
        public Joint joint;
        public Rigidbody body;
        public ConstantForce towForce;
        /// <summary>
        /// Multiplier on the mass target, set from a cosine so entries near either end get up to
        /// about 3.47 and the middle about 1.8.
        /// </summary>
        public float weight;
    }
    /// <summary>
    /// Null whenever the segment list changes; SlowUpdate rebuilds it on its next tick.
    /// </summary>
    private UpdateParts[] _updateParts;
    
    /// <summary>
    /// Shortening fail counter: rises by 0.5 on each step the end distance does not shrink and
    /// falls by 1 when it does.
    /// </summary>
    private float
        _adaptFailCt = 0;

    enum DStatus { stays=0, shrinks=1, grows=2};

    /// <summary>
    /// startAtA and startAtB begin a towing run at one end of the cache; next moves one entry
    /// further.
    /// </summary>
    enum TowingAction { startAtA=0, startAtB=1, next=2 };
    /// <summary>
    /// _towIdx indexes _updateParts, _towInc is +1 or -1, and TowIdxDone counts the steps taken
    /// since the last start, one per segment pulled in.
    /// </summary>
    int _towIdx, _towInc,
        TowIdxDone = 0;
    
    /// <summary>
    /// Picks the segment to tow. From B it starts at entry 1 and moves up; from A it starts at
    /// Length - TowIdxOffsetA - 1 and moves down, e.g. entry 7 of 10 with offset 2. A start puts
    /// every cached body back on standard drag, while a next step leaves earlier towed bodies on
    /// towing drag until the next start; the returned body gets towing drag.
    /// </summary>
    private UpdateParts GetTowItem(TowingAction towingAction) {
	    bool reset = false;
        switch(towingAction) {
            case TowingAction.next:
                _towIdx += _towInc ;
                TowIdxDone++;
                break;
            case TowingAction.startAtA:
                _towIdx = (_updateParts.Length - TowIdxOffsetA - 1);
				_towInc = -1;
				reset = true;
				break;
            case TowingAction.startAtB:
                reset = true;
                _towIdx = 1;
				_towInc = 1;
		        break;
        }
		if(reset) {
			TowIdxDone = 0;
			foreach (var item in _updateParts)
			{
				item.body.drag = MassDragStandard;
			}
		}
		UpdateParts towItem = _updateParts[_towIdx];
        towItem.body.drag = MassDragTowing;
		return towItem;
    }
    
    /// <summary>
    /// Handle of the running adapt, stopped by the next AdaptLengthMeter call.
    /// </summary>
    Coroutine _adaptCoroutine;

    /// <summary>
    /// Runs alongside the inserts in _create: after 0.2 s it pushes the A-end segment toward gobA
    /// every 0.05 s until within 0.5 units (1 in RestoreMode), hinges it there, then waits for the
    /// inserts to finish before reporting the connection and starting SlowUpdate. Because inserts
    /// go in at index 0, the last segment stays the first one created.
    /// </summary>
    IEnumerator _connectToA() {
        ResetUpdateParts();
        yield return new WaitForSeconds(0.2f);

        Joint lastJoint = segments[segments.Length-1].GetComponent<Joint>();
        Rigidbody lastbody = segments[segments.Length-1].GetComponent<Rigidbody>();
        ConstantForce force = lastbody.gameObject.AddComponent<ConstantForce>();
        
        float doneDist = RestoreMode? 1 : 0.5f;
        Vector3 lposMountPointOnA;
        if(WorldTool.GetMountPointOnBodyForChild (gobA, out lposMountPointOnA, out rBodyA)) {
            Vector3 diff;
            do {
                diff = gobA.transform.position - lastbody.transform.position;
                Vector3 dir = diff.normalized;
                force.force = dir * ThrowingForce;
                yield return new WaitForSeconds(0.05f);
            } while(diff.magnitude > doneDist);
            
            CreateJointOnA (lastbody, lastJoint.connectedAnchor);
        } else {
            Debug.LogWarning("cannot find RigidBody for gobA");
        }
        // Removed on both branches, so the push stops whether or not the hinge was made.
        Destroy(force);

        // Reporting and the updater wait for the last insert, as SlowUpdate sizes its cache from
        // the segment count.
        while(isCreating) {
            yield return new WaitForSeconds(0.5f);
        }

        OnHasConnectedToA();
        RunUpdater(true);
    }

    /// <summary>
    /// Builds the hinge only when none exists and A has a mount point; otherwise it returns the
    /// current jointOnA unchanged, which may be null. The hinge turns about z and is anchored at
    /// A's mount point plus OffsetAnchorOnA.
    /// </summary>
    Joint CreateJointOnA (Rigidbody mountToBody, Vector3 connectedAnchor) {
        Vector3 lposMountPointOnA;
        if(jointOnA==null && WorldTool.GetMountPointOnBodyForChild (gobA, out lposMountPointOnA, out rBodyA)) {
            jointOnA = rBodyA.gameObject.AddComponent<HingeJoint>();
            jointOnA.autoConfigureConnectedAnchor = false;
            jointOnA.axis = new Vector3(0, 0, 1);
            jointOnA.connectedAnchor = connectedAnchor;
            jointOnA.anchor = lposMountPointOnA + OffsetAnchorOnA;
            jointOnA.connectedBody = mountToBody;
            jointOnA.enablePreprocessing = false;
        }
        return jointOnA;
    }

    /// <summary>
    /// Clearing the field lets CreateJointOnA build a new hinge.
    /// </summary>
    void DeleteJointOnA() {
        Destroy(jointOnA);
        jointOnA = null;
    }

    /// <summary>
    /// Throws the handle at B: every 0.04 s a ConstantForce on this object points at B's offset
    /// anchor, scaled by the A-end segment's mass. The closest distance reached is recorded;
    /// falling back more than AddSegmentsIfConnectBFailsDistance beyond it pays out a segment, at
    /// most once per WaitAfterInsert seconds. Past the give-up time the rope is unmounted.
    /// </summary>
    protected override IEnumerator _MoveToAndConnectToGameObjectB() {
        ResetUpdateParts();
        SetIsConnecting(true);
        yield return new WaitForSeconds(0.1f);

        ConstantForce towForce = this.gameObject.AddComponent<ConstantForce>();
        Rigidbody lastjointBody = segments[segments.Length-1].GetComponent<Rigidbody>();
        Vector3 dir; 
        float 
            _minDist = 9999,
            _nextInsertTime = Time.time,
            _giveUpTime = RestoreMode? (Time.time + 60) : (Time.time + ConnectGiveUpAfterSeconds);

        float doneDist = RestoreMode? 2 : 0.3f;

        Vector3 dest, d;
        do {
            dest = gobB.transform.TransformPoint(OffsetAnchorOnB);
            d = dest - transform.position;
            dir = d.normalized;
            towForce.force = dir * ThrowingForce * lastjointBody.mass;
            if(d.magnitude < _minDist) {
                _minDist = d.magnitude;
            }

            // E.g. closest 2.0 with the default 0.5: a distance of 2.6 inserts a segment.
            if(d.magnitude > _minDist + AddSegmentsIfConnectBFailsDistance && Time.time > _nextInsertTime) {
                InsertSegmentAt0();
                _nextInsertTime = Time.time + WaitAfterInsert;
            }

            yield return new WaitForSeconds (0.04f);
            if (Time.time > _giveUpTime) {
                UnmountAndDestroy ();
                UIMessage.DisplayTop ("line.mount.giveup", 4);
                yield break;
            }
        } while(d.magnitude > doneDist);
        
        // One more segment is added before the handle snaps onto the exact anchor point.
        InsertSegmentAt0();
            transform.position = dest;

        ConnectToGameObjectB();

        Destroy(towForce);
        yield return new WaitForSeconds(1);

        this.SetIsConnecting(false);
        _mover = null;
    }

    public override void ConnectToGameObjectB() {
        // Segment 0's joint, which holds the handle, is handed on to be attached to B.
        ReplaceHandleToObjectB(segments[0].GetComponent<Joint>());
    }

    /// <summary>
    /// Starting count from Length, truncated and kept within 3 to MaxNumberOfSegments: Length 12.5
    /// at 1 per segment gives 12, Length 1 gives 3.
    /// </summary>
    int numberOfSegments() {
        return (int)Mathf.Clamp(Length / LengthPerSegement, 3, MaxNumberOfSegments);
    }

    /// <summary>
    /// Destroys the cached tow forces and drops the cache; SlowUpdate adds fresh ConstantForces
    /// when it rebuilds. Changes to the segment array call this, as cached indices would no longer
    /// match.
    /// </summary>
    void ResetUpdateParts(){
        Debug.Log("ResetUpdateParts");
        if(_updateParts != null) {
            foreach (var item in _updateParts)
            {
                Destroy(item.towForce);
            }
            _updateParts = null;
        }
    }

    /// <summary>
    /// Restarts SlowUpdate, or stops it and drops the cache without destroying its forces.
    /// </summary>
    void RunUpdater(bool b){
        StopCoroutine("SlowUpdate");
        if(b) {
            StartCoroutine("SlowUpdate");
        } else {
            if(_updateParts != null) {
                _updateParts = null;
            }
        }
    }

    /// <summary>
    /// Every 0.15 s it builds the cache when missing, otherwise turns joint load into segment mass.
    /// The load average divides each joint force, with its vertical part cut to a tenth, by its
    /// body's mass; each mass then eases toward that average times its weight, clamped between
    /// MassMinimum and MassMaximum. Exceptions are swallowed so the loop keeps running.
    /// </summary>
    IEnumerator SlowUpdate() {
        float interval = 0.15f;
        // 0.0125 per 0.15 s tick gives about 0.083 per step for the smoothed tension.
        float smoothingRate = (1/interval)*0.0125f;

        Vector3 _gravityPull = Vector3.down * Gravity;
        Vector3 _gravityPullUnder = _gravityPull * 0.2f;
        while (true)
        {
            yield return new WaitForSeconds(interval);

            try
            {
                if(_updateParts == null) {
                    // Only interior segments are cached; with two or fewer the cache stays null
                    // and this branch repeats.
                    if(segments.Length > 2) {
                        _updateParts = new UpdateParts[segments.Length-2];

                        float angle = 0;
                        float angleStep = Mathf.PI * 2/_updateParts.Length;

                        for (int i=0; i<_updateParts.Length; i++)
                        {
                            UpdateParts item = _updateParts[i];
                            item.weight = (Mathf.Cos(angle) + 1)/1.2f + 1.8f;
                            angle += angleStep;

                            item.towForce = segments[(i+1)].GetComponent<ConstantForce>();
                            if (item.towForce == null)
                            {
                                item.towForce = segments[(i+1)].AddComponent<ConstantForce>();
                            }

                            item.body = segments[(i+1)].GetComponent<Rigidbody>();
                            item.joint = segments[(i+1)].GetComponent<Joint>();
                            
                            item.joint.axis = new Vector3(1, 0, 1);

                            _updateParts[i] = item;

                            segments[(i+1)].GetComponent<Collider>().enabled = true;
                        }

                        // The two end segments get fixed heavy masses, 50 at B and 20 at A, and no
                        // collision.
                        segments[0].GetComponent<Collider>().enabled = false;
                        segments[0].GetComponent<Rigidbody>().mass = 50;

                        segments[segments.Length-1].GetComponent<Collider>().enabled = false;
                        segments[segments.Length-1].GetComponent<Rigidbody>().mass = 20;
                    }
                } else {
                    float force = 0;
                    if(_updateParts.Length>0) {
                        foreach (var item in _updateParts)
                        {
                            Vector3 f = item.joint.currentForce;
                            f.y *= 0.1f;
                            force += f.magnitude / item.body.mass;
                        }
                        ForcePerMass = force / _updateParts.Length * MassGrowFactor + MassGrowOffset;

                        int towedCount = 0;
                        foreach (var item in _updateParts)
                        {
                            // The lerp factor is the 0.15 s interval, so each tick closes 15
                            // percent of the gap to the target.
                            item.body.mass = Mathf.Clamp (Mathf.Lerp(item.body.mass, ForcePerMass * item.weight, interval),
                                                          MassMinimum, MassMaximum);

                            
                                if(item.towForce != null) {
                                    // Tow forces carry the gravity pull, full above y = 0 and a
                                    // fifth below; this overwrites any tow set by _adaptLength on
                                    // every tick.
                                    item.towForce.force = item.body.mass * (item.body.transform.position.y > 0? _gravityPull : _gravityPullUnder);
                                    towedCount++;
                                }
                        }  

                        // A tow force destroyed elsewhere leaves the count short, so the cache is
                        // dropped and rebuilt next tick.
                        if(towedCount<_updateParts.Length) {
                            ResetUpdateParts();
                        }

                        ForcePerMassIntegrated += (ForcePerMass-ForcePerMassIntegrated) * smoothingRate;

                        
                        // Raises A's drag once the smoothed load passes 5 times MassMinimum, up to
                        // 0.5, and never lowers it here: smoothed 8 with MassMinimum 1 gives at
                        // least 0.3.
                        rBodyA.drag = Mathf.Max (rBodyA.drag, Mathf.Clamp ((ForcePerMassIntegrated - MassMinimum*5 )*0.1f, 0,0.5f));
                    }
                }
            } catch(System.Exception) {
            }
        }
    }
    
    public override float GetTensionForce() {
        return ForcePerMassIntegrated;
    }

    /// <summary>
    /// The name carries the rope's guid and the new segment count.
    /// </summary>
    GameObject _newSegment(int idx, float len) {
        GameObject seg = UnityEngine.Object.Instantiate(SegmentObject);
        seg.name = "RopeSeg-" + guid + "-" + idx;
        seg.GetComponent<Rigidbody>().drag = MassDragStandard;

        return seg;
    }

    /// <summary>
    /// Adds a segment at the B end. Unless connectToBody is given, the new segment takes over the
    /// old segment 0's connected body and anchor; the old segment 0 is then rejoined to the new one
    /// with a zero anchor. The arrays are copied one larger, and the new segment is placed one
    /// segment length above the body it hangs on.
    /// </summary>
    void InsertSegmentAt0(Rigidbody connectToBody = null) {
        if(segments.Length >= MaxNumberOfSegments) {
            Debug.LogWarning("Max number of segments reached!");
            return ;
        }

        int newCount = segments.Length+1;
        Vector3 connectedAnchor = Vector3.zero;

        if(segments.Length>0) {
            Joint joint = segments[0].GetComponent<Joint>();
            if(connectToBody == null) {
                connectToBody = joint.connectedBody;
                connectedAnchor = joint.connectedAnchor;
            }

            joint.connectedAnchor = Vector3.zero;
        }

        GameObject[] segs = new GameObject[newCount];
        Transform[] pts = new Transform[newCount+1];
        for (int i=0; i<newCount-1; i++)
        {
            segs[i+1] = segments[i];
            pts[i+1] = points[i];
        }
        // gobA stays the final point.
        pts[newCount] = points[newCount-1];

        GameObject seg = _newSegment(newCount, newCount==1? LengthPerSegement / 2 : LengthPerSegement);
        Rigidbody body = seg.GetComponent<Rigidbody>();
        
        segs[0] = seg;
        pts[0] = seg.transform;

        segments = segs;
        points = pts;

        seg.transform.position = connectToBody.transform.position;
        body.MovePosition(connectToBody.transform.position + new Vector3(0, LengthPerSegement, 0));

        Joint joint2 = seg.GetComponent<Joint>();

        joint2.autoConfigureConnectedAnchor = false;
        joint2.connectedBody = connectToBody;
        joint2.axis = new Vector3(1, 1, 1);
        joint2.anchor = new Vector3(0, LengthPerSegement, 0);
        joint2.connectedAnchor = connectedAnchor;
        
        seg.GetComponent<CapsuleCollider>().height = LengthPerSegement * 0.9f;

        if(newCount>1) {
            joint2 = segments[1].GetComponent<Joint>();
            joint2.connectedBody = body;

            seg.transform.rotation = segments[1].transform.rotation;
        }

        // The added vertex copies its neighbour until Update sets positions.
        linerenderer.positionCount = points.Length;
        if(points.Length>1) {
            linerenderer.SetPosition(points.Length-1, linerenderer.GetPosition(points.Length-2));
        }

        ResetUpdateParts();
        // Length follows the count: 8 segments at 1 each gives 8.
        Length = segments.Length * LengthPerSegement;


    }

    /// <summary>
    /// True while _create is still inserting; _connectToA waits on it.
    /// </summary>
    bool isCreating;
    /// <summary>
    /// Builds the initial chain once: n segments inserted at index 0, 0.07 s apart, each hanging
    /// from this object's body, while _connectToA runs alongside.
    /// </summary>
    IEnumerator _create() {
        ResetUpdateParts();
        
        if(segments != null) {
            yield break;
        }
        
        RunUpdater(false);
        int n = numberOfSegments();
        segments = new GameObject[0];
        points = new Transform[1];

        Rigidbody _body = this.GetComponent<Rigidbody>();

        // With no segments yet, points holds only gobA.
        points[segments.Length] = gobA.transform;

        isCreating = true;
        StartCoroutine("_connectToA");
        
        for (int i=0; i<n; i++) {
            InsertSegmentAt0(_body);
            yield return new WaitForSeconds(0.07f);
        }
        isCreating = false;
        
        ResetUpdateParts();
    }

    /// <summary>
    /// Frees the B end: segment 0 is rejoined to this object's body at a zero anchor, and the body
    /// falls under gravity with no parent.
    /// </summary>
    public override void DisconnectFromGameObjectB() {
        base.DisconnectFromGameObjectB();

        Joint joint = segments[0].GetComponent<Joint>();
        Rigidbody body = base.GetComponent<Rigidbody>();
        var col = segments[0].GetComponent<Collider>();
        col.enabled = true;
        
        joint.connectedBody = body;
        joint.connectedAnchor = new Vector3(0, 0, 0);
        body.isKinematic = false;
	    body.useGravity = true;

        transform.SetParent(null);
    }

    
    
    public override void UnmountAndDestroy() {
        StartCoroutine(_unmount());
    }
    
    /// <summary>
    /// Reels the rope in from A: every 0.5 s the A-end segment is destroyed, the hinge on A moves
    /// to the next one, and points shrink by one. The segments array keeps its length; only the
    /// drawn path shortens. It stops at index 1, then destroys everything.
    /// </summary>
    IEnumerator _unmount() {
        if (_mover != null) {
            StopCoroutine(_mover);
        }
        RunUpdater(false);
        DisconnectFromGameObjectB();
        int i = segments.Length-1;
        // Requires jointOnA; its mass scales are reset to 1 before the reel-in.
        jointOnA.massScale = jointOnA.connectedMassScale = 1;

        while(i > 1) {
            Length = i * LengthPerSegement;
            SendNotification(Message.unspawn);
            yield return new WaitForSeconds(0.5f);
            ResetUpdateParts();

                Joint joint = segments[i-1].GetComponent<Joint>();

                Joint joint2 = segments[i-2].GetComponent<Joint>();
                // Segment i - 1 takes over the connected body of segment i - 2's joint; for i = 2
                // that is the body held by segment 0.
                joint.connectedBody = joint2.connectedBody;

            jointOnA.connectedBody = segments[i-1].GetComponent<Rigidbody>();

                Destroy(segments[i]);
            i--;

            linerenderer.positionCount = i+1;
            points = new Transform[i+1];
            for (int j=0; j<i; j++)
            {
                points[j] = segments[j].transform;
            }
            points[i] = gobA.transform;
        }

        DestroyAll(true);
    }

    /// <summary>
    /// Cuts at the A end: keeps segments 0 to idx - 1, at least one, destroys the rest and hangs
    /// the new last segment on jointOnA. E.g. 10 segments with idx 6 keeps 6 and destroys 4.
    /// </summary>
    void RemoveSegmentsFromIdxToEnd(int idx) {
        ResetUpdateParts();

        if(idx<1) {
            idx = 1;
        }
        GameObject[] segs = new GameObject[idx];
        Transform[] pts = new Transform[idx+1];
        for (int i=idx; i<segments.Length; i++) {
            Destroy(segments[i]);
        }

        for (int i=0; i<idx; i++) {
            segs[i] = segments[i];
            pts[i] = points[i];
        }
        pts[idx] = gobA.transform;

        jointOnA.connectedBody = segs[segs.Length-1].GetComponent<Rigidbody>();

        segments = segs;
        points = pts;
        linerenderer.positionCount = idx+1;
    }

    /// <summary>
    /// Cuts at the B end: removes segments 1 to idx, keeps segment 0, joins the segment after the
    /// gap to it and moves segment 0 onto that segment. E.g. 10 segments with idx 3 destroy 1, 2
    /// and 3 and leave 7, with old segment 4 at index 1.
    /// </summary>
    void RemoveSegmentsAt1(int idx) {
        if(idx < 1) {
            return ;
        }
        ResetUpdateParts();

        int n = segments.Length - idx;

        GameObject[] segs = new GameObject[n];
        Transform[] pts = new Transform[n+1];
        for (int i=1; i<=idx; i++) {
            Destroy(segments[i]);
        }

        segs[0] = segments[0];
        pts[0] = points[0];

        for (int i=1; i<n; i++) {
            segs[i] = segments[idx+i];
            pts[i] = points[idx+i];
        }

        Joint joint = segs[1].GetComponent<Joint>();
        joint.connectedBody = segments[0].GetComponent<Rigidbody>();
        joint.connectedAnchor = Vector3.zero;
        segs[0].transform.position = segs[1].transform.position;

        pts[n] = gobA.transform;

        segments = segs;
        points = pts;
        linerenderer.positionCount = n+1;
    }
    /// <summary>
    /// Compares squared distances; if none is under 99999, about 316 units, index 0 is returned.
    /// </summary>
    int FindClosestSegmentIdx(Vector3 pos) {
        int bestIdx =0;
        float bestDist = 99999;
        for (int i=0; i<segments.Length; i++) {
            float mag = (pos-segments[i].transform.position).sqrMagnitude;
            if(mag < bestDist) {
                bestDist = mag;
                bestIdx = i;
            }
        }
        return bestIdx;
    }
    
    /// <summary>
    /// Lets the nearest segment only reduce the cut: at A (reverseGobs) the larger index keeps more
    /// segments, at B the smaller index removes fewer.
    /// </summary>
    int FindClosestSegmentIdxClamped(Vector3 pos, bool reverseGobs, int preferredSegmentIdx) {
        int idx = FindClosestSegmentIdx(pos);
        if(reverseGobs) {
            if(idx > preferredSegmentIdx) {
                preferredSegmentIdx = idx;
            }
        } else if(idx < preferredSegmentIdx) {
            preferredSegmentIdx = idx;
        }
        return preferredSegmentIdx;
    }

    /// <summary>
    /// Index counted back from A: 10 segments and len 3.5 give (int)6.5 = 6, floored at 0.
    /// </summary>
    int GetSegmentIdxForLengthToA( float len) {
        int i = (int)(segments.Length - len / LengthPerSegement);
        return i>0? i : 0;
    }


    

    /// <summary>
    /// Nulling linerenderer also stops Update from drawing.
    /// </summary>
    protected override void Delete() {
        RunUpdater(false);
        Destroy(jointOnA);
        for (int i=0; i<segments.Length; i++) {
            Destroy(segments[i]);
        }
        linerenderer = null;

        base.Delete();
    }

    void Update()
    {
        if(linerenderer == null) {
            return ;
        }
        for (int i = 0; i < points.Length; i++)
        {
            linerenderer.SetPosition(i, points[i].position);
        }
    }

    /// <summary>
    /// 0 until a tow step has been taken, then the share of AdaptingTowTimeout left: counter 4 of
    /// 10 gives 0.6, reaching 0 at 10 or more.
    /// </summary>
    public override float GetAdaptMood() {
        if(TowIdxDone==0) {
            return 0f;
        }

        return Mathf.Max (0, (AdaptingTowTimeout-_adaptFailCt)/AdaptingTowTimeout);
    }

    IEnumerator _adaptLengthAtA(float add) {
        return _adaptLength(add, true);
    }

    IEnumerator _adaptLengthAtB(float add) {
        return _adaptLength(add, false);
    }

    /// <summary>
    /// Changes length by add world units. Lengthening inserts one segment at B every 0.3 s until
    /// the target or the cap. Shortening tows cached segments one by one toward the end being
    /// shortened (A when reverseGobs, else B), then cuts the pulled-in run out and rejoins that
    /// end. The updater is restarted when it finishes.
    /// </summary>
    IEnumerator _adaptLength(float add, bool reverseGobs) {
        float

            _lenTarget = 0;

        bool _lengthen = add >= 0;

        float _towForce = TowingIncrease;

        _adaptFailCt = 0;

        float _giveUpForce = AdaptingGiveUpForce;
        
        if(RestoreMode) {
            _giveUpForce = 2000;
        }

        // Length never goes under four segments; if that leaves the target at the current length
        // nothing happens.
        _lenTarget = Mathf.Max (LengthPerSegement * 4, Length + add);
        if(_lenTarget == Length) {
            Debug.Log("minimum length reached - abort");
            yield break;
        }

        SendNotification(Message.adaptBegin);

        int preferredSegmentIdx = 1;

        if(!_lengthen) {
            // Segments to pull in, by truncation: shortening by 3.5 at 1 per segment gives 3, so
            // index 4 at B; at A with 12 segments and offset 2 it is 12 - 3 - 2 = 7.
            preferredSegmentIdx = Math.Max(0, (int)(-add / LengthPerSegement));

            if(reverseGobs) {
                preferredSegmentIdx = segments.Length - preferredSegmentIdx - TowIdxOffsetA;
            } else {
                preferredSegmentIdx += 1;
            }

            Debug.Log("preferredSegmentIdx="+preferredSegmentIdx);
        }

        Joint joint = null;
        UpdateParts _reverseTowItem, _currTowItem;
        // SlowUpdate rebuilds a dropped cache on its next tick; an adapt stopped after its cut
        // had switched the updater off, so it is started again.
        if(_updateParts == null) RunUpdater(true);
        while(_updateParts == null) yield return new WaitForSeconds(0.15f);
        // Entry next to A, pushed back toward B during A-end shortening while the ends drift
        // apart.
        _reverseTowItem = _updateParts[_updateParts.Length-1];
        

        Transform gob1Transform, gob2Transform;

        if(reverseGobs) {
            gob1Transform = gobB.transform;
            gob2Transform = gobA.transform;
            _currTowItem = GetTowItem(TowingAction.startAtA);
        } else {
            if(!_lengthen) {
                joint = segments[0].GetComponent<Joint>();
                // At B the handle is taken off B for the shortening and reattached after the cut.
                ReplaceObjectBToHandle(joint);
            }
            gob1Transform = gobA.transform;
            gob2Transform = gobB.transform;
            _currTowItem = GetTowItem(TowingAction.startAtB);
        }

        bool cut = false;

        float _lastDistance = 0;
        DStatus 
            distanceStatus = DStatus.stays;

        float _lastTowDist = 9999;
        int _failWait = 0;

        while(true) {
            Vector3 dist = gob2Transform.position - gob1Transform.position;
            Vector3 towDist = gob2Transform.position - _currTowItem.body.position;
            Vector3 towDirection = towDist.normalized;
            float len = dist.magnitude;
            Length = segments.Length * LengthPerSegement;

            // _lastDistance moves only when the change exceeds DistanceZeroRange, so slow drift
            // adds up until it counts.
            if(Mathf.Abs(len-_lastDistance) < DistanceZeroRange) {
                distanceStatus = DStatus.stays;
            } else {
                distanceStatus = len > _lastDistance? DStatus.grows : DStatus.shrinks;
	            _lastDistance = len;
            }

			if(_lengthen) {
                SendNotification(Message.lengthChanged);
                if( Length >=_lenTarget || segments.Length >= MaxNumberOfSegments){
                    SendNotification(Message.adaptOk);
                    break;
                }
                InsertSegmentAt0();
                yield return new WaitForSeconds (0.3f);

            } else {

                if(_currTowItem.towForce == null) {
                    // Two retries (counter 0 and 1) before giving up.
                    if(_failWait++<2) {
                        ResetUpdateParts();
                        yield return new WaitForSeconds(1);
                        // The rebuilt cache holds new tow forces for the same segments.
                        _currTowItem = _updateParts[_towIdx];
                        _reverseTowItem = _updateParts[_updateParts.Length-1];
                        continue;
                    } else {
                        Debug.Log("_currTowItem invalid");
                        SendNotification(Message.adaptOk);
                        break;
                    }
                }

                // The vertical pull is doubled and kept between -0.1 and 1, so a towed segment is
                // barely pulled down.
                towDirection.y = Mathf.Clamp(towDirection.y * 2, -0.1f, 1);
                _currTowItem.towForce.force = towDirection * _towForce;

                Debug.Log("towidx=" + _towIdx + "(" + _currTowItem.body + ") force=" + _currTowItem.joint.currentForce.magnitude
                    + " len="+len + " " + distanceStatus);

                if(reverseGobs) {
                    if(distanceStatus == DStatus.grows) {
                        // Scaled by AdaptFrameLength over the physics step: e.g. 0.1 s over 0.02 s
                        // gives 5 times the tow force.
                        _reverseTowItem.towForce.force = - dist.normalized * _towForce * (AdaptFrameLength / Time.fixedDeltaTime);
                    } else {
                        _reverseTowItem.towForce.force = Vector3.zero;
                    }
                }

                // Tow force ramps up while the joint is slack and the towed segment is not closing
                // in, and decays by 5 percent otherwise.
                if(_towForce < TowingForce
                    && _currTowItem.joint.currentForce.magnitude < 50) {
                    if(towDist.magnitude > _lastTowDist) {
                        _towForce += TowingIncrease;
                    }
                } else {
                    _towForce *= 0.95f;
                }

                // Load above the give-up force (2000 in RestoreMode) cuts at once, no further than
                // the segment nearest the target end.
                if(_currTowItem.joint.currentForce.magnitude > _giveUpForce) {
                    preferredSegmentIdx = FindClosestSegmentIdxClamped(gob2Transform.position, reverseGobs, preferredSegmentIdx);
                    cut = true;
                    Debug.Log("TOWFORCE TOO HIGH");
                    SendNotification(RestoreMode? Message.adaptOk : Message.adaptTooHard);
                } else if(towDist.magnitude < 0.4f) {
                    
                    // Within 0.4 units of the target end the next segment is taken, until
                    // preferredSegmentIdx is reached and the run is cut.
                    if(reverseGobs? _towIdx > preferredSegmentIdx : _towIdx < preferredSegmentIdx) {
                        _currTowItem = GetTowItem(TowingAction.next);
                    } else {
                        cut = true;
                        SendNotification(Message.adaptOk);
                    }
                } 
                _lastTowDist = towDist.magnitude;
                
                // The reported length leaves out segments already pulled in: 12 segments with 3
                // done gives 9.
                Length = (segments.Length-TowIdxDone)*LengthPerSegement;
                SendNotification(Message.lengthChanged);

                    // From zero, 21 steps without shrinking pass a timeout of 10 and warn; 31 pass
                    // 15 and fail with a cut at the nearest segment.
                    if(distanceStatus == DStatus.shrinks) {
                        _adaptFailCt=Math.Max(0, _adaptFailCt-1);
                    } else {
                        _adaptFailCt+=0.5f;
                    }

                    Debug.Log("_adaptFailCt=" + _adaptFailCt);
                    if( _adaptFailCt > AdaptingTowTimeout) {
                        
                        if(_adaptFailCt > AdaptingTowTimeout*1.5f) {
                            SendNotification(RestoreMode? Message.adaptOk : Message.adaptFailed);
                            cut = true;
                            preferredSegmentIdx = FindClosestSegmentIdxClamped(gob2Transform.position, reverseGobs, preferredSegmentIdx);
                            if(!RestoreMode) Signal.Fire("line-tight-give-up", 60);
                        } else if (!RestoreMode) {
                            Signal.Fire("line-tight-too-hard", 60);
                        }
                    }
                
                if(cut) {
                    // The updater stops first, so the cache is dropped before the arrays change.
                    RunUpdater(false);
                    Debug.Log("cut SegmentIdx="+preferredSegmentIdx);

                    if(reverseGobs) {
                        // Keeps A on the current jointOnA, or builds one on the towed segment if
                        // none exists; RemoveSegmentsFromIdxToEnd then rehangs it on the new last
                        // segment.
                        CreateJointOnA(_currTowItem.body, _currTowItem.joint.connectedAnchor);
                        RemoveSegmentsFromIdxToEnd(preferredSegmentIdx);
                    } else {
                        RemoveSegmentsAt1(preferredSegmentIdx);
                        ReplaceHandleToObjectB(joint);
                    }
                    Length = segments.Length * LengthPerSegement;
                    // No segment was pulled in before the cut.
                    if(TowIdxDone == 0) {
                        SendNotification((RestoreMode? Message.adaptOk : Message.adaptTooHard));
                    }
                    break;
                }
			}


            yield return new WaitForSeconds (AdaptFrameLength);
        }
        // Cleared before the final pause; RestoreMode ends and the updater restarts after it.
        _adaptCoroutine = null;
        yield return new WaitForSeconds (0.5f);
        RestoreMode = false;
       RunUpdater(true);
    }

    /// <summary>
    /// Stops any running adapt before starting one; add is converted from real to world length.
    /// </summary>
    public override void AdaptLengthMeterAtA (float add) {
        if(_adaptCoroutine != null) {
            StopCoroutine(_adaptCoroutine);
        }
       _adaptCoroutine = StartCoroutine(_adaptLengthAtA(WorldTool.Length_RealToWorld(add)));
    }

    public override void AdaptLengthMeterAtB(float add) {
        if(_adaptCoroutine != null) {
            StopCoroutine(_adaptCoroutine);
        }
       _adaptCoroutine = StartCoroutine(_adaptLengthAtB(WorldTool.Length_RealToWorld(add)));
    }

    /// <summary>
    /// Annotations follow end B.
    /// </summary>
    public override Transform GetAnnotationTransform() {
        return gobB.transform;
    }
}
