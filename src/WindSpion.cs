/*
 * Wind indicator made of a chain of jointed point objects hanging below this object. Each point's
 * joint connects to the previous rigidbody, starting with this object's own. The last body gets a
 * ConstantForce that a coroutine sets from the global wind every two seconds. A LineRenderer is
 * redrawn each frame from this object through the points. Create rebuilds the chain at start and
 * on teleport messages.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class WindSpion : MonoBehaviour
{
    public GameObject SpionPoint=null;
    public Color Color;

    List<Transform> Points = null;
    public int NumberOfPoints = 2;
    public float DistanceBetweenPoints = 0.5f;
    public float WindSpeedScale = 0.1f;

    LineRenderer LineRenderer;
    ConstantForce windForce;

    void Start()
    {
        LineRenderer = GetComponent<LineRenderer>();
        LineRenderer.endColor = LineRenderer.startColor = Color;
        Create();

        StartCoroutine(tick());
        BoatFloat.onNotification += BoatFloat_OnNotification;
    }

    void BoatFloat_OnNotification(BoatMessage message, BoatFloat boatfloat)
    {
        switch(message)
        {
            case BoatMessage.Teleported:
            Create();
            break;
        }
    }

    void Create()
    {
        // Removes any previous chain first, so a rebuild after a teleport does not leave old
        // points behind.
        Delete();

        Rigidbody target = GetComponent<Rigidbody>();
        Points = new List<Transform>();
        
        float massFactor = 1;

        for(int i = 0; i < NumberOfPoints; i++)
        {
            GameObject go = Instantiate(SpionPoint);
            go.transform.SetParent(transform);
            // Points sit a spacing apart below this object; with 0.5, the first is at -0.5 and the
            // second at -1.0. Unparenting then keeps the world position while detaching the point.
            go.transform.localPosition = new Vector3(0, -(DistanceBetweenPoints*i+DistanceBetweenPoints), 0);
            go.transform.SetParent(null);
            Points.Add(go.transform);
            Joint joint = go.GetComponent<Joint>();
            joint.autoConfigureConnectedAnchor = false;
            joint.connectedAnchor = new Vector3(0, 0, -DistanceBetweenPoints/2);
            // The anchors sit half a spacing apart along z on each side of the joint.
            joint.anchor = new Vector3(0, 0, DistanceBetweenPoints/2);
            joint.connectedBody = target;
            target = go.GetComponent<Rigidbody>();
            // Each point's mass is scaled by a growing factor: 1, then 1.1, then 1.21.
            target.mass*=massFactor;
            massFactor*=1.1f;
        }

        // The force goes on the last body of the chain; with zero points that body is this
        // object's own rigidbody.
        windForce = target.gameObject.AddComponent<ConstantForce>();

        // One position more than the point count, because index 0 is this object.
        LineRenderer.positionCount = NumberOfPoints + 1;
    }

    void Delete()
    {
        if(Points!=null)
        {
            foreach(var t in Points)
            {
                if(t.gameObject!=null) 
                    Destroy(t.gameObject); 
            }
        }

    }

    void OnDestroy()
    {
        Delete();
        BoatFloat.onNotification -= BoatFloat_OnNotification;
    }

    IEnumerator tick()
    {
        while(true)
        {
            // Example: a wind speed of 10 with WindSpeedScale 0.1 gives a force of magnitude 1;
            // WeatherControl.Instance must already exist.
            windForce.force = WeatherControl.Instance.GetWind() * WindSpeedScale;
            yield return new WaitForSeconds(2.0f);
        }
    }

    void Update()
    {
        int idx=1;
        // Draws from this object through each point in creation order.
        LineRenderer.SetPosition(0, transform.position);
        foreach(var t in Points)
        {
             LineRenderer.SetPosition(idx, t.position);
             ++idx;
        }
    }



}
