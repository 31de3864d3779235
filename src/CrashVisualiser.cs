/*
 * Spawns effect prefabs for crash types, either at a world position, where the copy is destroyed
 * after five seconds, or parented to an object at a local offset. Prefabs come from the single
 * instance registered in Start, so calls must come after it.
 */
using UnityEngine;

public class CrashVisualiser : MonoBehaviour {
    
    public enum Type { None, Kawoom }
    public GameObject[] Prefabs;

    static CrashVisualiser Instance;

    public static void ShowAtPosition( Vector3 position, Type type, Vector3 offset )
    {
        GameObject prefab = _prefabFor( type );
        if( prefab == null )
            return;

        GameObject duplicate = GameObject.Instantiate( prefab );
        duplicate.transform.position = position + offset;
        GameObject.Destroy( duplicate, 5.0f );
    }

    public static void ShowAtObject( GameObject gob, Type type, Vector3 offset )
    {
        GameObject prefab = _prefabFor( type );
        if( prefab == null )
            return;

        GameObject duplicate = GameObject.Instantiate( prefab );
        // The parented copy gets no timed destroy and stays until its parent or someone else
        // removes it.
        duplicate.transform.SetParent( gob.transform );
        duplicate.transform.localPosition = offset;
    }

    static GameObject _prefabFor( Type type )
    {
        switch( type )
        {
            case Type.Kawoom:
                // Kawoom maps to the first array slot; None and any other value yield null, which
                // both callers treat as nothing to show.
                return Instance.Prefabs[0];

            default:
                return null;
        }
    }
    void Start()
    {
        Instance = this;
    }
}
