/*
 * Flashes the first child as a lamp in groups of LightGroup half-second flashes, then pauses
 * before the next group.
 */
using UnityEngine;
using System.Collections;

public class Lighthouse : MonoBehaviour {
    GameObject lamp;
    public int LightInterval = 4;
    public int LightGroup = 2;

    void Start()
    {
        lamp = transform.GetChild(0).gameObject;
        lamp.SetActive(false);

        StartCoroutine("_blink");
    }

    IEnumerator _blink()
    {
        // With the defaults 4 and 2, the pause is about 2 s plus under 0.02 s, so one full cycle
        // lasts about LightInterval seconds.
        float wait = (LightInterval - LightGroup) + (Random.Range(0, 1000) / 50000f); // small variation

        while (true)
        {
            for(int i=0;i<LightGroup;i++) { 
                lamp.SetActive(true);
                yield return new WaitForSeconds(0.5f);
                lamp.SetActive(false);
                yield return new WaitForSeconds(0.5f);            
            }

            yield return new WaitForSeconds(wait);
        }
    }
}
