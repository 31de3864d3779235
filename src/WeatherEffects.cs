/*
 * Defines a boat message enum and a wind effects holder. On camera position-change notices, the
 * holder follows the camera horizontally at height zero. SetWind turns the holder to the wind
 * direction and passes the strength to the child WindMist, or zero while mist is off.
 */
using UnityEngine;


public enum BoatMessage
{
    None,
    Spawned,
    Teleported,
    Forward,
    Backward,
    DestroyFenders
}


public class WeatherEffects : MonoBehaviour
{
    public bool MistActive = false;

    WindMist _windmist;

    WindMist WindMist
    {
        // Looks up the first WindMist on this object or its children once and caches it; while
        // none is found, the lookup repeats on each access.
        get { 
            if(_windmist == null)
            {
                _windmist = GetComponentInChildren<WindMist>();
            }
            return _windmist;
        }
    }

    void Start()
    {
        CameraControl.onNotification += CameraControl_OnNotification;
    }

    void CameraControl_OnNotification(CameraMessage message, CameraControl obj)
    {
        switch(message)
        {
            case CameraMessage.PositionCHanged:
            // Height is pinned to zero, so only the camera's x and z are followed.
            transform.position = new Vector3(obj.transform.position.x, 0, obj.transform.position.z);
            break;
        }
    }

    void OnDestroy()
    {
        CameraControl.onNotification -= CameraControl_OnNotification;
    }

    public void SetWind(Quaternion direction, float strength)
    {
        transform.rotation = direction;
        // WeatherControl sets MistActive from the "EffectsMistShow" preference in LateStart.
        if(MistActive)
        {
            WindMist.SetSpeed(strength);
        }
        else
            WindMist.SetSpeed(0);
    }
}
