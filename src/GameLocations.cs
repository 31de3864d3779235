/*
 * Captures the children of one scene object as named world positions with a y rotation, then
 * deactivates that object. Lookups are static: GetLocationByName returns the first record whose
 * name matches exactly, or null for a null or unknown name.
 */
using UnityEngine;

public class GameLocation {
    public string name;
    public Vector3 position;
    public float rotation;
}

public class GameLocations : MonoBehaviour {
    static GameLocation[] _locations;

    public static GameLocation[] GetLocations()
    {
        return _locations;
    }
    public static GameLocation GetLocationByName(string name)
    {
        if( name == null)
            return null;

        foreach (GameLocation rec in _locations)
        {
            if( name == rec.name) {
                return rec;
            }
        }
        return null;
    }
    // Use this for initialization
    void Start() {
        // One record per direct child, in transform order; grandchildren are not included.
        _locations = new GameLocation[transform.childCount];
        int i = 0;
        foreach (Transform child in transform)
        {
            GameLocation loc = new GameLocation();
            loc.position = child.position;
            loc.rotation = child.eulerAngles.y;
            loc.name = child.gameObject.name;
            _locations[i] = loc;
            i++;
        }
        // The holder is deactivated only after every world position has been copied.
        gameObject.SetActive(false);
    }

}
