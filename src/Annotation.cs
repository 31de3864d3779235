/*
 * Keeps world-space marker objects following target transforms and scales them with camera
 * distance. ClampToTransform makes one marker per target, returning the existing entry for a
 * repeated target. The first clamp starts SlowUpdate, which every 0.1 seconds refreshes labels,
 * moves markers to HoverHeightY above each target's XZ position, turns them toward the camera and
 * applies one shared scale. The coroutine ends once ClampList is empty and is restarted by the
 * next clamp. Awake must run before any clamp, since it creates the list and sets the static
 * instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Annotation : MonoBehaviour {

  static public Annotation instance { get; private set; }

  public enum ObjectType { Sphere, Cube };

  public float HoverHeightY = 2;
  public float InWorldSize = 1;
  [Header("Displays annotation objects clamped to a transforms")]
  [Tooltip("List of usable template prefabs")]
  public GameObject[] WorldObjects;

  List<AnnotationClamp> ClampList;

  Coroutine _update;

  public AnnotationClamp ClampToTransform( Transform target, ObjectType type )
  {
    AnnotationClamp al = findTransform( target );
    if ( al != null )
      return al;

    int type_int = (int)type;
    al = new AnnotationClamp();
    ClampList.Add( al );
    // The enum value indexes WorldObjects, so the array order must match ObjectType: Sphere uses
    // element 0 and Cube uses element 1.
    al.Marker = Instantiate(WorldObjects[type_int] );
    al.target = target;
    al.Marker.transform.position = target.position;

    // _update is cleared when the coroutine ends, so only one update loop runs at a time.
    if ( _update == null )
      _update = StartCoroutine( SlowUpdate());
    return al;
  }

  public void UnclampFromTransform( Transform target )
  {
    AnnotationClamp al = findTransform( target );
    if ( al != null )
    {
      Destroy( al.Marker );
      ClampList.Remove( al );
    }
  }

  AnnotationClamp findTransform( Transform target )
  {
    foreach ( AnnotationClamp al in ClampList )
      if ( al.target == target )
        return al;
    return null;
  }

  void Awake()
  {
    instance = this;
    ClampList = new List<AnnotationClamp>();
  }

  IEnumerator SlowUpdate()
  {
    while ( ClampList.Count > 0 )
    {
      Transform cam = Camera.main.transform;
      float distAvg = -1;
      foreach ( AnnotationClamp al in ClampList )
      {
        al.UpdateLabel();
        try
        {
          al.Marker.transform.position = new Vector3(al.target.position.x, HoverHeightY, al.target.position.z);
          al.Marker.transform.LookAt( cam );
          float d = Vector3.Distance(al.target.position, Camera.main.transform.position) * 0.1f;
          // Each new distance is averaged with the running value, so later entries weigh more:
          // distances 10 and 30 give 1, then (1+3)/2 = 2.
          if ( distAvg < 0 )
            distAvg = d;
          else
            distAvg = (distAvg+d)/2;          
        }
        catch (System.Exception e)
        {
          // An exception, such as from a destroyed target, drops that entry. The loop breaks
          // because the list was just changed during enumeration, and the remaining entries wait
          // for the next pass.
          Destroy( al.Marker );
          ClampList.Remove( al );
          break;
        }
      }
      // All markers share one scale from 1 to 7 times InWorldSize; a lone target 50 units away
      // gives 5.
      if ( distAvg < 1 )
        distAvg = 1;
      else if ( distAvg > 7 )
        distAvg=7;
      foreach ( AnnotationClamp al in ClampList )
      {
        al.Marker.transform.localScale = new Vector3( distAvg, distAvg, distAvg ) * InWorldSize;
      }
      yield return new WaitForSeconds( 0.1f );
    }
    _update = null;
  }

}

public class AnnotationClamp
{
  public GameObject Marker;
  public Transform  target;
  public delegate string GetLabel();
  GetLabel getLabelFn;

  public void SetLabel( string txt )
  {
    Marker.GetComponentInChildren<TMPro.TextMeshPro>().text = txt;
  }

  public void SetLabelCallback( GetLabel fn )
  {
    getLabelFn = fn;
  }

  public void UpdateLabel()
  {
    if (getLabelFn!=null)
      SetLabel(getLabelFn());
  }
}
