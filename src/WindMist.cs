/*
 * Wind-driven mist particle effect. Awake caches the particle modules along with the starting
 * color and speed. Camera height notices place the mist relative to the camera. SetSpeed shows the
 * mist only above MinSpeed, scaling its alpha, start speed and emission by the excess over that
 * threshold.
 */
using UnityEngine;

public class WindMist : MonoBehaviour
{
    public float OffsetY = -6;
    public float MaxY = 30;
    public float MinSpeed = 20;

    public float SpeedScale = 1.0f;
    public float ColorStart = 0.05f;
    public float ColorSpeedScale = 0.0075f;
    public float AmountScale = 0.5f;

    float speedDefault;
    float _z;

    ParticleSystem ps;
    ParticleSystem.MainModule pm;
    ParticleSystem.EmissionModule em;
    ParticleSystem.MinMaxGradient color;

    void Start()
    {
        CameraControl.onNotification += CameraControl_OnNotification;
    }


    /// <summary>
    /// The defaults are captured here, before any SetSpeed call, so scaling always starts from the
    /// authored start speed and color.
    /// </summary>
    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        // The module structs write through to the particle system, so setting their properties
        // later takes effect without reassigning them.
        pm = ps.main;
        em = ps.emission;

        color = pm.startColor;
        speedDefault = pm.startSpeed.constant;

        _z = transform.localPosition.z;
    }

       
    void CameraControl_OnNotification(CameraMessage message, CameraControl obj)
    {
        switch(message)
        {
            case CameraMessage.HeightChanged:
            // Example: camera height 10 with OffsetY -6 gives 4; height 50 gives 44, which is
            // clamped to 30.
            float y = Mathf.Clamp(obj.transform.position.y + OffsetY, -1, MaxY);
            transform.localPosition = new Vector3(0, y, _z);
            break;
        }
    }

    void OnDestroy()
    {
        CameraControl.onNotification -= CameraControl_OnNotification;
    }
    public void SetSpeed(float v)
    {
        if(v > MinSpeed)
        {
            // v 30 gives excess 10, so alpha 0.05 + 0.075 = 0.125, emission 5 per second and start
            // speed default + 10.
            float excess = v-MinSpeed;
            gameObject.SetActive(true);
            pm.startColor = new Color(color.color.r, color.color.g, color.color.b, ColorStart + excess * ColorSpeedScale);
            pm.startSpeed = speedDefault + excess * SpeedScale;
            em.rateOverTime = excess * AmountScale;
        }
        else
        {
            // The camera subscription is made in Start and removed in OnDestroy, so it stays in
            // place while the object is inactive.
            gameObject.SetActive(false);
        }
    }


}
