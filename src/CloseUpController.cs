/*
 * Shows close-up camera views of registered shots. Each shot is a camera origin and a look target,
 * stored in a static dictionary keyed by the origin object's name. While enabled, the tick
 * coroutine cycles the camera through a copy of the shots, one per second, and Update keeps it
 * aimed at the current target. Registering a shot activates the viewer, and removing the last one
 * hides it and destroys leftover temporary objects.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using TMPro;

public class CloseUpController : MonoBehaviour {

    struct Shot {
        public Transform Origin;
        public Transform Target;
        public string Label;
    }

   
    /// <summary>
    /// Set in Start; every static entry point depends on it.
    /// </summary>
    private static CloseUpController Instance;
    private Camera myCamera;
	private Transform CurrTarget;
	
    public GameObject ViewerImageObject;

    public TextMeshProUGUI myLabel;
    private static List<GameObject> _tmpgobs;
    private static Dictionary<string, Shot> Shots; 
	    
    void Start () {

        Instance = this;

        _tmpgobs = new List<GameObject>();
        myCamera = GetComponentInChildren<Camera>();
        myLabel.text = string.Empty;
        Shots = new Dictionary<string, Shot>();
        Instance.gameObject.SetActive(false);
        Instance.ViewerImageObject.SetActive(false);
    }

    private void OnEnable () {

        // Deactivation stops coroutines, so the tick loop is restarted on every enable.
        StartCoroutine(tick());

    }

    public void ShowHelp () {

        HelpController.RunChapter("CloseupScreen",true);
    }

    public static void MakeTemporarySnapshotLookingToPlayer(Vector3 pointOfInterest,float offset,float height,float distance,float duration=3,CrashVisualiser.Type visualizer=CrashVisualiser.Type.None, string labelKey=null ) {

        Instance.gameObject.SetActive(true);
        Instance.ViewerImageObject.SetActive(true);
        Instance.StartCoroutine (Instance._MakeTemporarySnapshotLookingToPlayer (pointOfInterest,offset,distance,height,duration,visualizer,labelKey));

    }

    private IEnumerator _MakeTemporarySnapshotLookingToPlayer (Vector3 pointOfInterest,float offset,float distance,float height,float duration,CrashVisualiser.Type visualizer,string labelKey) {
        
        GameObject GobTarget = new GameObject("_tmp_target");
        _tmpgobs.Add(GobTarget);
        CrashVisualiser.ShowAtObject(GobTarget,visualizer,Vector3.down*offset);

        GobTarget.transform.position = pointOfInterest + Vector3.up * offset;

        // The origin lies beyond the point on the line from the player's boat, so the camera looks
        // back toward the player. Example: point (0,0,10), boat at (0,0,0), distance 5 and height
        // 2 give (0,2,15).
        Vector3 dir = (pointOfInterest-Player.GetBoatFloat().transform.position).normalized;

        GameObject GobOrigin = new GameObject("_tmp_origin");
        _tmpgobs.Add(GobOrigin);

        Vector3 _loc = pointOfInterest + dir * distance + Vector3.up * height;

        if(_loc.y < 1) _loc.y = 1;

        GobOrigin.transform.position = _loc;
        
        CloseUpController.MakeSnapshotFor (GobOrigin.transform,GobTarget.transform,labelKey);

        // The realtime wait ends the snapshot on time even at timeScale 0.
        yield return new WaitForSecondsRealtime (duration);

        Instance.transform.SetParent(null);
        Destroy(GobTarget,1);
        // Destroy takes effect after the frame, so the origin transform stays usable in the
        // DisableSnapshotFor call below.
        Destroy(GobOrigin);

        // Removed from the list first, so the cleanup in DisableSnapshotFor does not destroy them
        // a second time.
        _tmpgobs.Remove(GobOrigin);
        _tmpgobs.Remove(GobTarget);

        CloseUpController.DisableSnapshotFor (GobOrigin.transform,GobTarget.transform);

    }

    public static void MakeSnapshotFor (Transform origin,Transform target,string labelKey=null) {

        string key = origin.gameObject.name;
        // The first shot registered under a name wins and later ones are ignored, including
        // temporary ones, which all share the name _tmp_origin.
        if(Shots.ContainsKey(key))  return;

        Shot S = new Shot();
        S.Origin = origin;
        S.Target = target;

        S.Label = labelKey != null ? Localization.StringForKey(labelKey) : null;
        
        Shots.Add(key,S);

        Instance.gameObject.SetActive(true);
        Instance.ViewerImageObject.SetActive(true);

    }

    public static void DisableSnapshotFor (Transform origin,Transform target) {
        
        string key = origin.gameObject.name;

        // Only the shot this origin made is removed; an ignored shot of the same name leaves it.
        if(Shots.ContainsKey(key) && Shots[key].Origin == origin) {
            Shots.Remove(key);
        }

        if (Shots.Count == 0) {
            Instance.gameObject.SetActive(false);
            Instance.ViewerImageObject.SetActive(false);
            Instance.CurrTarget = null;

            for (int i = 0; i < _tmpgobs.Count; i++) {
                Destroy(_tmpgobs[i],1);
            }
            _tmpgobs.Clear();
        }

        
    }

	private IEnumerator tick() {

		while(true) {

            yield return new WaitForEndOfFrame();

            // Iterates a copy, so shots added or removed during the one-second waits do not break
            // enumeration.
            List<Shot> _lst = new List<Shot>();

            foreach(KeyValuePair<string,Shot> pair in Shots) {
                _lst.Add(pair.Value);
            }

            while(_lst.Count > 0) {
                
                Shot s = _lst[0];
                CurrTarget = s.Target;
                
                // Parenting and then zeroing the local position moves the camera onto the origin;
                // detaching right after leaves it at that world position.
                transform.SetParent(s.Origin);
                transform.localPosition = Vector3.zero;
                
                myCamera.transform.LookAt(CurrTarget);

                // A shot without a label keeps showing the previous label.
                if (s.Label != null) myLabel.text = s.Label;

                _lst.RemoveAt(0);

                transform.SetParent(null);
                
                yield return new WaitForSeconds(1f);
            }


		}	
	}

    void Update () {

        if (CurrTarget != null) {
            myCamera.transform.LookAt(CurrTarget);
        }

    }

}
