/*
 * Drives the boat's cockpit instruments four times a second: speed text, engine rpm and
 * temperature needles, the apparent-wind needle and text, and an optional wind vane on the boat.
 * Each tick reads the player's BoatFloat and the weather wind, sets the pointer transforms, then
 * renders the instrument camera manually.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;

public class InstrumentController : MonoBehaviour {
    public Camera InstrumentCamera;
    BoatFloat boat;
    TextMesh SpeedText;
    TextMesh WindText;
    Transform PointerRpm;
    Transform PointerTemp;
    Transform PointerWind;
    
    void Start() {
        CameraTool.CheckForTargetTexture(InstrumentCamera);
        boat = WorldTool.FindGameObject("Player").GetComponent<BoatFloat>();
        SpeedText = WorldTool.FindGameObject("InstrumentSpeedText").GetComponent<TextMesh>();
        PointerRpm = WorldTool.FindGameObject("pointer_rpm").transform;
        PointerTemp = WorldTool.FindGameObject("pointer_temp").transform;
        PointerWind = WorldTool.FindGameObject("pointer_wind").transform;
        WindText = WorldTool.FindGameObject("text_wind").GetComponent<TextMesh>();
        StartCoroutine("_Tick");
    }

    IEnumerator _Tick() {
        while (true) {
            yield return new WaitForSeconds(0.25f);
            Vector3 v = boat.GetRigidbody().velocity;
            v = new Vector3(v.x, 0, v.z);
            // Invariant culture with F1 always yields one '.', so the split has two parts; for
            // example, 3.46 becomes "3.5" and shows 3 followed by a smaller 5.
            string velText = v.magnitude.ToString("F1", CultureInfo.InvariantCulture);
            string[] velArr = velText.Split('.');
            SpeedText.text = velArr[0] + ".<size=40>" + velArr[1] + "</size>";


            // Every engine writes the same two pointers, so the last engine's values are the ones
            // left showing.
            for (int i = 0; i < boat.EnginePowers.Length; ++i) {


                float rpm = boat.getEngineRPM(i);
                float rpmZeroAngle = (boat.EngineDamaged[i]) ? 142 : 123;
                // An rpm of 0 points at 123 degrees, or 142 when damaged, and each unit of rpm
                // turns 180 degrees; for example, rpm 0.5 gives 33.
                PointerRpm.localEulerAngles = new Vector3(0, 0, (rpm * -180) + rpmZeroAngle);
                // Temperature maps to 115 minus 53 degrees per unit of its absolute value.
                PointerTemp.localEulerAngles = new Vector3(0, 0, (Mathf.Abs(boat.EngineTemperature[i]) * -53) + 115);
            }


            Quaternion playerRot = boat.transform.rotation;

            Vector3 windTrue = WeatherControl.Instance.GetWind();
            float playerRotY = playerRot.eulerAngles.y * Mathf.Deg2Rad;
            float boatspeed = boat.backward ? -v.magnitude : v.magnitude;
            // Wind from the boat's own motion points opposite its heading; speed is negated when
            // moving backward.
            Vector3 windBoat = new Vector3(
                -Mathf.Sin(playerRotY) * boatspeed,
                0,
                -Mathf.Cos(playerRotY) * boatspeed
            );


            Vector3 windApp = windTrue + windBoat;


            // Apparent-wind angle in degrees from the z axis, offset by 180 plus the heading for
            // the dial; the wind vane turns by the negative of that angle.
            float windAngle = Mathf.Atan2(-windApp.x, windApp.z) * Mathf.Rad2Deg;
            float pointerAngle = windAngle + (180 + playerRot.eulerAngles.y);
            PointerWind.localEulerAngles = new Vector3(0, 0, (pointerAngle));
            WindText.text = windApp.magnitude.ToString("F1");
            InstrumentCamera.Render();
            if (boat.Verklicker != null)
            {
                boat.Verklicker.transform.localEulerAngles = new Vector3(0, -pointerAngle, 0);
            }
        }
    }
}
