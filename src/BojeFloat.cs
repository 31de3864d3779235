/*
 * Keeps a floating rigidbody on the ocean surface with a distance-based level of detail. Every 2
 * seconds a coroutine checks the main camera distance and either enables physics with random
 * torque and wind force, or makes the body kinematic and snaps it to the water height. FixedUpdate
 * applies buoyancy only in physics mode, through the attached ConstantForce. The anchor child is
 * detached at Start and destroyed with the body, and rope messages for ropes ending at this object
 * set the anchor offset and interpolation.
 */
using UnityEngine;
using System.Collections;

public class BojeFloat : MonoBehaviour, IisMountpoint, IuseRopeCollider {

    public bool UseAsMountPoint = true;
    public float FloatHeight=0;
    public float MaxDistanceToCamera = 200f;
    public GameObject AnchorGob;
    public Vector3 AnchorPoint;

    public float RandomDrift = 10;
    public float FloatForce = 60;
    public float WindPressure = 0.1f;

    private Ocean ocean;
    private Rigidbody rbody;
    private bool _accurate = false;
    
    private float _oceanY;
    private int _oceanPullTick = 0;
    private ConstantForce myforce;
	private Vector3 force= new Vector3 ();
    private float anchorDown;


    void Start () {

        ocean = Ocean.Singleton;
        rbody = GetComponent<Rigidbody>();
        myforce = GetComponent<ConstantForce>();
        StartCoroutine(watch());

        AnchorGob.name = name + "+anchor";
        // The anchor's local y is reused as its world height after detaching, so the anchor sits
        // at that absolute depth.
        anchorDown = AnchorGob.transform.localPosition.y;
        AnchorGob.transform.SetParent(null);
        AnchorGob.transform.position = new Vector3(AnchorGob.transform.position.x, anchorDown, AnchorGob.transform.position.z);
    
        Rope.onNotification += Rope_OnNotification;
    }

	private void OnDestroy () {

        Rope.onNotification -= Rope_OnNotification;
        Destroy(AnchorGob);

    }

    private void Rope_OnNotification (Rope.Message msg,Rope rope) {

        if (rope.gobB != gameObject) return;

        switch (msg) {

            case Rope.Message.prepare:
                rope.OffsetAnchorOnB = AnchorPoint;
                rbody.interpolation = RigidbodyInterpolation.Interpolate;
                break;

            case Rope.Message.unspawn:
                rbody.interpolation = RigidbodyInterpolation.None;
                break;

        }
        
    }

   
    #region IisMountpoint

    public bool IsFloating() {
        return true;
    }

    public bool UseMountPoint() {
        return UseAsMountPoint;
    }

    #endregion


    #region Watcher

    IEnumerator watch () {

        // A random delay below 0.1 seconds staggers the checks of many instances.
        yield return new WaitForSeconds(Random.value/10);

        while(true) {

            // Any exception in a pass is swallowed, and the check retries after 2 seconds.
            try {

                float d = Vector3.Distance(Camera.main.transform.position, transform.position);
                if ( d< MaxDistanceToCamera) {

                    _accurate = true;

                    rbody.isKinematic = false;
                    myforce.torque =new Vector3 (Random.Range(-RandomDrift, RandomDrift), 0, Random.Range(-RandomDrift,RandomDrift));
                    // Whatever y this gives is overwritten by the buoyancy in FixedUpdate.
                    force = WeatherControl.Instance.GetWindSquared() * WindPressure;
                    
                } else {

                    _accurate = false;
                    rbody.isKinematic = true;
                    Vector3 p = transform.position;
                    float oy = ocean.GetWaterHeightAtLocation2 (p.x, p.z);
                    transform.position = new Vector3(transform.position.x,oy,transform.position.z);
                    
                }
            } catch (System.Exception) {
                
            }
            yield return new WaitForSeconds(2);
        }
        
    }
    #endregion

    private void FixedUpdate () {

        if(!_accurate) return;

        Vector3 pos = transform.position;

        if (_oceanPullTick <= 0) {

            _oceanY = ocean.GetWaterHeightAtLocation2 (pos.x, pos.z)+FloatHeight;
            // Buoyancy is recomputed on every 22nd physics step: 21 steps count down, then the
            // next recomputes, while ConstantForce keeps applying the last value.
            _oceanPullTick = 21;

            float diff = _oceanY-pos.y;

            if (diff < 0) {
                force.y = 0;
            } else {
                // Force grows with the square of the depth below the target height: 0.5 units
                // under with FloatForce 60 gives 15. Above the surface, only the wind part
                // remains.
                force.y = Mathf.Pow(diff,2) * FloatForce;            
            }

            myforce.force = force;

        } else {
            _oceanPullTick--;
        }
        
    }


}
