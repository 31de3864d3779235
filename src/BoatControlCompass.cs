/*
 * Finds the compass models named in the boat config and resets their world yaw every quarter
 * second in a coroutine. Each compass gets an offset equal to its yaw minus the boat's yaw at
 * Start. The coroutine then writes that offset as the compass's world yaw, with zero pitch and
 * roll. A name that cannot be found is logged and skipped.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class BoatControlCompass : MonoBehaviour
{
    private BoatFloat cBoatfloat;
    private BoatParam BoatConfig;

    protected List<CObject> Objects;

    void Start()
    {
        cBoatfloat = GetComponent<BoatFloat>();
        BoatConfig = cBoatfloat.GetBoatConfig();

        Objects = new List<CObject>();
        foreach (Compass mconfig in BoatConfig.Compassi)
        {
            GameObject g = GameObject.Find(mconfig.ModelName);
            if (g != null)
            {
                CObject cobj = new CObject();
                cobj.gameobject = g;

                // The offset takes the boat's yaw at start off the compass yaw and stays fixed
                // afterwards.
                float pY = cBoatfloat.transform.eulerAngles.y;
                cobj.offset = g.transform.eulerAngles.y - pY;

                Objects.Add(cobj);
            }
            else
                Debug.LogError("Cannot find compass by name " + mconfig.ModelName);
        }

        StartCoroutine("_Tick");
    }

    private IEnumerator _Tick()
    {
        while (true)
        {
            // The wait comes first, so the first update happens 0.25 s after Start.
            yield return new WaitForSeconds(0.25f);

            for (int i = 0; i < Objects.Count; i++)
            {
                CObject o = Objects[i];
                // Setting world Euler angles overrides any rotation inherited from the parent
                // boat.
                o.gameobject.transform.eulerAngles = new Vector3(0, o.offset, 0);
            }
        }
    }

    protected class CObject
    {
        public GameObject gameobject;
        public float offset;
    }

}
