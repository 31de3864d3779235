/*
 * Marks an area that tracks which objects are inside it and, when entered, fires a signal and runs
 * a help chapter. A CollisionTriggerRelay on the Area renderer's object forwards enter and exit
 * events to OnColliderEnter and OnColliderExit, which keep InsideMe free of duplicates; BerthWatch
 * reads that list. The tick coroutine hides the Pointer while the main camera is closer than
 * HidePointerDistance. Settings come from JSON through OnReceiveJson and are written back by
 * OnRequestJson.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class TriggerArea : MonoBehaviour, ICollisionTrigger, IJSONSerializer
{
  public GameObject Pointer;
  public float      HidePointerDistance;
  public Renderer   Area;

  string  HelpChapter;
  string  FireSignal;
  bool    HelpReset;
  bool    Once;
  bool    Immediate;
  bool    _triggered;

  [NonSerialized]
  public List<GameObject> InsideMe = new List<GameObject>();

  void Start()
  {
    // The trigger collider sits on the Area object; its relay reports entries and exits to us.
    if ( Area.GetComponent<CollisionTriggerRelay>() == null )
      Area.gameObject.AddComponent<CollisionTriggerRelay>();
  }

  void OnEnable()
  {
    if ( HidePointerDistance > 0)
      StartCoroutine( "tick" );
  }

  IEnumerator tick()
  {
    while (true)
    {
      if ( Vector3.Distance(Camera.main.transform.position, transform.position) < HidePointerDistance )
        Pointer.SetActive( false );
      else
        Pointer.SetActive( true );
      yield return new WaitForSeconds(5);
    }
  }

  public void OnColliderEnter( Collider myCollider, GameObject other )
  {
    if ( !InsideMe.Contains( other ))
      InsideMe.Add( other );
    // With Once set, only the first entry fires; later entries still update InsideMe.
    if ( Once && _triggered )
      return;
    _triggered = true;

    if ( FireSignal != string.Empty )
    {
      Signal.Fire( FireSignal );
    }

    if ( HelpChapter != string.Empty )
    {
      if ( HelpReset )
        HelpController.Reset();
      HelpController.RunChapter( HelpChapter, Immediate );
    }
  }

  public void OnColliderExit( Collider myCollider, GameObject other )
  {
    InsideMe.Remove( other );
  }

  public void OnReceiveJson( JSONNode N )
  {
    Area.enabled = N["Area"].AsInt>0;
    // A missing key leaves the distance at 0, which turns the pointer check off.
    HidePointerDistance = N["HidePointerDistance"]!=null?N["HidePointerDistance"].AsFloat:0;
    Pointer.SetActive( false );
    // A check already running is ended, so one runs at a time.
    StopCoroutine( "tick" );
    if ( HidePointerDistance > 0)
      StartCoroutine( "tick" );
    if ( N["Pointer"].AsInt>0)
      Pointer.SetActive( true );
    // Size is given in real units and converted to world scale; OnRequestJson divides by the same
    // factor to convert back.
    if ( N["Size"]!=null )
      Area.gameObject.transform.localScale = WorldTool.Length_RealToWorld(1) * N["Size"].AsVector ;
    // Appending an empty string turns the node into its string value.
    HelpChapter = N["Chapter"]+string.Empty;
    HelpReset = N["Reset"].AsInt>0;
    Immediate = N["Immediate"].AsInt>0;
    Once = N["Once"].AsInt>0;
    // Hidden deactivates the whole object, which also stops its coroutines.
    if ( N["Hidden"].AsInt>0)
      gameObject.SetActive(false);
    FireSignal = N["Fire"]+string.Empty;
  }

  public void OnRequestJson( JSONNode N )
  {
    N["Area"].AsInt = Area.enabled?1:0;
    N["HidePointerDistance"].AsFloat = HidePointerDistance;
    N["Pointer"].AsInt = Pointer.activeInHierarchy?1:0;
    N["Size"].AsVector = Area.gameObject.transform.localScale / WorldTool.Length_RealToWorld(1);
    N["Chapter"] = HelpChapter!=null?HelpChapter:string.Empty;
    N["Reset"].AsInt = HelpReset?1:0;
    N["Immediate"].AsInt = Immediate?1:0;
    N["Once"].AsInt = Once?1:0;
    // Hidden is saved as the opposite of the active state.
    N["Hidden"].AsInt = gameObject.activeInHierarchy?0:1;
    N["Fire"] = FireSignal!=null?FireSignal:string.Empty;
  }

}
