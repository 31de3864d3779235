/*
 * Singleton wind simulation. Two NatureOscillators supply a target speed and direction each
 * second, and _calc eases the current wind 30% toward them. Speed and Gust set the speed
 * oscillator's low amplitude and its range; Direction and Drift set the direction oscillator's
 * center and spread. Half a second after Awake, LateStart starts a tick that also drives audio and
 * ocean settings when an Ocean exists, or a simple tick otherwise. GetWind and GetWindSquared
 * cache their vectors until a tick or UpdateNow marks them stale.
 */
using UnityEngine;
using System.Collections;

public class WeatherControl : MonoBehaviour
{
    public static WeatherControl Instance { get; private set; }

    public WeatherEffects Effects;
    Ocean Ocean;

    public float CurrSpeed;
    public Quaternion CurrDirection = Quaternion.Euler(0,0,0);

    public float FogStartScale = 3;
    public float FogEndScale = 25;

    public float OceanWavesMin = 0.1f;
    public float OceanWavesFactor = 0.01f;

    public float OceanChoppyMin = 40;
    public float OceanChoppyFactor = 0.5f;

    public float OceanWaveDensity = 0.9f;
    public float OceanWaveDensityFactor = 0.02f;

    public float OceanFoamDuration = 1.8f;
    public float OceanFoamDurationFactor = 0.02f;

    public float OceanReflectivity = 0.9f;
    public float OceanReflectivityFactor = 0.01f;

    public float OceanSpecularityPower = 0.5f;
    public float OceanSpecularityPowerFactor = 0.01f;

    public float OceanFoamTiling = 4f;
    public float OceanFoamTilingFactor = 0.1f;

    public float OceanBumpTiling = 6f;
    public float OceanBumpTilingFactor = 0.1f;

    public float OceanWaterColorFactor = 0.02f;

    Vector3 _cwind;
    Vector3 _cwindS;
    float _speedDelta;
    bool _docalc = true;
    bool _docalcS = true;

    float[] waterColor = new float[3];
    float[] surfaceColor = new float[3];

    float FogStart, FogEnd;

    public float Speed
    {
        get { return oscSpeed.AmpLow; }
        set 
        { 
            // Keeps the gust range while moving the base. Example: low 5 and high 8, then Speed =
            // 10, give low 10 and high 13.
            float range = oscSpeed.AmpHi - oscSpeed.AmpLow;
            oscSpeed.AmpLow = value;
            oscSpeed.AmpHi = value + range;
        }
    }

    public float Gust
    {
        get { return oscSpeed.AmpHi - oscSpeed.AmpLow; }
        set
        {
            oscSpeed.AmpHi = oscSpeed.AmpLow + value;
        }
    }

    public float Direction
    {
        get { return oscDirection.GetCenterAmplitude();}
        // Each setter passes the other's current value, so changing direction keeps the drift and
        // vice versa.
        set { oscDirection.SetCenteredAmplitude(value, Drift);}
    }

    public float Drift
    {
        get { return oscDirection.GetRange();}
        set { oscDirection.SetCenteredAmplitude(Direction, value); }
    }


    void Awake()
    {
        Instance = this;
        _speedDelta = 0;
        // LateStart reads Ocean.Singleton and the fog settings half a second after Awake.
        Invoke("LateStart", 0.5f);

        oscDirection = new NatureOscillator();

        oscDirection.SpeedLow = 0;
        oscDirection.SpeedHi = 0.4f;
        oscDirection.ChangeProbability = 0.2f;

        oscSpeed = new NatureOscillator();

        oscSpeed.SpeedLow = 0;
        oscSpeed.SpeedHi = 0.5f;
        oscSpeed.ChangeProbability = 0.2f;

        // Must follow creation of oscDirection, because the Drift setter reads Direction from that
        // oscillator.
        Drift = 30;
    }

    public void UpdateNow()
    {
        // Snaps the current speed to the oscillator's low amplitude and marks both cached wind
        // vectors stale, without waiting for the easing ticks.
        CurrSpeed = Speed;
        _speedDelta = 0;
        _targetSpeed = CurrSpeed;
        _docalc = _docalcS = true;
    }

    void LateStart()
    {
        Ocean = Ocean.Singleton;
        if(Ocean != null)
        {
            StartCoroutine(tick());
            Color.RGBToHSV(Ocean.waterColor, out waterColor[0], out waterColor[1], out waterColor[2]);
            // The ocean colors are kept as HSV baselines, so _updateOcean darkens from fixed
            // values instead of compounding each time.
            Color.RGBToHSV(Ocean.surfaceColor, out surfaceColor[0],out surfaceColor[1],out surfaceColor[2]);
        }
        else
        {
            StartCoroutine(tickSimple());
        }

        FogStart = RenderSettings.fogStartDistance;
        FogEnd = RenderSettings.fogEndDistance;

        Effects.MistActive = Preferences.GetBool("EffectsMistShow", true);
    }

    public void Quiet()
    {
        Speed = 0;
        // Leaves the speed oscillator between 0 and 1.
        Gust = 1;
    }

    public Vector3 GetWind()
    {
        if(_docalc)
        {
            float rad = CurrDirection.eulerAngles.y * Mathf.Deg2Rad;
            // The vector points opposite the yaw with magnitude CurrSpeed. Example: yaw 0 gives
            // (0, 0, -speed) and yaw 90 gives (-speed, 0, 0). Writing CurrSpeed or CurrDirection
            // directly does not mark this cache stale.
            _cwind = new Vector3(-Mathf.Sin(rad)*CurrSpeed, 0, -Mathf.Cos(rad)*CurrSpeed);
            _docalc = false;
        }
        return _cwind;
    }

    public Vector3 GetWindSquared()
    {
        if(_docalcS)
        {
            float rad = CurrDirection.eulerAngles.y * Mathf.Deg2Rad;
            float sqrspeed = CurrSpeed * CurrSpeed;
            // Same direction as GetWind, but the magnitude is the speed squared; a speed of 3
            // gives 9.
            _cwindS = new Vector3(-Mathf.Sin(rad)*sqrspeed, 0, -Mathf.Cos(rad)*sqrspeed);
            _docalcS = false;
        }
        return _cwindS;
    }

    float _targetSpeed;
    float _targetDirection;

    NatureOscillator oscDirection;
    NatureOscillator oscSpeed;

    void _calc()
    {
        _targetSpeed = oscSpeed.GetTickValue();
        _targetDirection = oscDirection.GetTickValue();
       
        // Eases 30% toward the target each call. Example: current 10 and target 20 give 13.
        CurrSpeed = Mathf.Lerp(CurrSpeed, _targetSpeed, 0.3f);
        CurrDirection = Quaternion.Lerp(CurrDirection, Quaternion.Euler(0, _targetDirection, 0), 0.3f);
    }

    IEnumerator tick()
    {
        int ct = 0;
        while(true)
        {
            _calc();

            _docalc = _docalcS = true;
            // The post-increment makes this true on the fourth pass, when ct was 3, so the ocean
            // is retuned every fourth second.
            if(ct++ > 2)
            {
                _updateOcean();
                ct = 0;
            }

            Effects.SetWind(CurrDirection, CurrSpeed);
            AudioManager.Instance.PlayAtmoForWindSpeed(CurrSpeed);
            yield return new WaitForSeconds(1);
        }
    }

    IEnumerator tickSimple()
    {
        while(true)
        {
            _calc();
            _docalc = _docalcS = true;
            Effects.SetWind(CurrDirection, CurrSpeed);
            yield return new WaitForSeconds(1);
        }
    }
    void _updateOcean()
    {
        // Choppiness and wave height update on every call; the rest waits for a large enough
        // density change.
        Ocean.choppy_scale = OceanChoppyMin + CurrSpeed * OceanChoppyFactor;

        Ocean.SetWaves(Mathf.Clamp(OceanWavesMin + CurrSpeed * OceanWavesFactor, 0, 1));
        float wd = Mathf.Max(0.4f, OceanWaveDensity - CurrSpeed * OceanWaveDensityFactor);

        // Colors, foam, reflections, tiling and fog change only when the new density differs from
        // the ocean's by more than 0.05. Example: speed 20 gives max(0.4, 0.9 - 0.4) = 0.5.
        if(Mathf.Abs(wd - Ocean.waveDistanceFactor) > 0.05f)
        {
            // Lowers brightness from the LateStart baseline; speed 20 lowers V by 0.4.
            Ocean.waterColor = Color.HSVToRGB(waterColor[0], waterColor[1], waterColor[2] - CurrSpeed * OceanWaterColorFactor);
            Ocean.surfaceColor = Color.HSVToRGB(surfaceColor[0], surfaceColor[1], surfaceColor[2] - CurrSpeed * OceanWaterColorFactor);
            Ocean.matSetVars();

            Ocean.waveDistanceFactor = wd;
            Ocean.foamDuration = OceanFoamDuration - CurrSpeed * OceanFoamDurationFactor;
            Ocean.reflectivity = Mathf.Clamp(OceanReflectivity - CurrSpeed * OceanReflectivityFactor, 0, 1);
            Ocean.specPower = Mathf.Clamp(OceanSpecularityPower - CurrSpeed * OceanSpecularityPowerFactor, 0, 1);
            // The int cast truncates; speed 20 gives foam tiling 4 - 2 = 2.
            Ocean.foamUV = (int)Mathf.Clamp(OceanFoamTiling - CurrSpeed * OceanFoamTilingFactor, 1, 16);
            Ocean.bumpUV = (int)Mathf.Clamp(OceanBumpTiling - CurrSpeed * OceanBumpTilingFactor, 1, 16);

            // Fog shrinks from the distances captured in LateStart, floored at zero. Speed 20
            // pulls the start in by 60 and the end by 500.
            RenderSettings.fogStartDistance = Mathf.Max(0, FogStart - CurrSpeed * FogStartScale);
            RenderSettings.fogEndDistance = Mathf.Max(0, FogEnd - CurrSpeed * FogEndScale);
            Ocean.UpdateFog();
        }
    }
}
