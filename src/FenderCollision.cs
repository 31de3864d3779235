/*
 * Squeezes a fender's horizontal scale while it is pressed between colliders and lets it spring
 * back afterward. Collision callbacks track touching colliders and lower the shared squeeze
 * factor. Update applies that factor to the x and z scale only when it changes. A coroutine,
 * restarted on every collision exit, raises the factor back toward 1.
 */
using UnityEngine;
using System.Collections;

public class FenderCollision : MonoBehaviour {
    /// <summary>
    /// Touching colliders keyed by collider hash code; a repeated Enter for the same collider is
    /// ignored.
    /// </summary>
    System.Collections.Hashtable collList;
    float squeeze = 1.0f;
    Vector3 unsqueezedSize;
    float squeezeThreshold;
    GameObject MyFender;
    Rigidbody MyBody;
    Coroutine _unsqueezer = null;
    float _lastsqueeze = 0;
    // Use this for initialization
    void Start() {
        collList = new System.Collections.Hashtable();
        Collider c = GetComponent<Collider>();
        MyFender = c.gameObject;
        unsqueezedSize = MyFender.transform.localScale;

        MyBody = MyFender.GetComponent<Rigidbody>();
        // The threshold grows with mass; for example, a 50 kg body gives 0.005.
        squeezeThreshold = MyBody.mass / 10000.0f;  // default behaviour up to mass of 100kg

    }
    void OnCollisionEnter(Collision collision)
    {
        int key = collision.collider.GetHashCode();

        if (!collList.ContainsKey(key))
        {
            collList.Add(key, collision );
        }
    }
    void OnCollisionExit(Collision collision)
    {

        int key = collision.collider.GetHashCode();
        collList.Remove(key);

        if (_unsqueezer != null)
        {
            StopCoroutine(_unsqueezer);
        }
        _unsqueezer = StartCoroutine(unsqueeze());
    }
    void OnCollisionStay(Collision collision)
    {
        
        // Squeezing is considered only while more than one collider is touching, so one contact
        // alone never squeezes.
        if (collList.Count > 1 )
        {
            float force = collision.impulse.magnitude;
            // An impulse of 300 gives a volume of 0.006; the 0.2 cap is reached at an impulse of
            // 10000.
            float volume = Mathf.Min(force *  0.00002f, 0.2f);
            if (volume > squeezeThreshold)
            {
                AudioManager.Instance.PlayFenderSqueeze((volume - squeezeThreshold) * 1000, MyFender.transform.position);

                if (squeeze > 0.02f) 
                {
                    if (_unsqueezer != null) {
                        StopCoroutine(_unsqueezer);
                        _unsqueezer = null;
                    }

                    // Each strong contact step lowers squeeze by twice the volume, floored at 0;
                    // once squeeze is at or below 0.02, it is not lowered further.
                    squeeze -= volume * 2;

                    if (squeeze < 0.00f)
                    {
                        squeeze = 0.00f;
                    } 
                }
            }
            else {
                if (squeeze < 1.0f)
                {
                    // Weak contacts restore squeeze slowly, by 0.01 per physics step.
                    squeeze += 0.01f;
                }
            }               
        }
    }



    void Update() {
        // _lastsqueeze starts at 0 while squeeze starts at 1, so the first Update always writes
        // the scale.
        if(squeeze!=_lastsqueeze) {
            MyFender.transform.localScale = new Vector3(unsqueezedSize.x * squeeze, unsqueezedSize.y, unsqueezedSize.z * squeeze );
            _lastsqueeze = squeeze;
        }
    }

	/////////////////
	//PRIVATE functions
	/////////////////
    IEnumerator unsqueeze()
    {
        // Adds fixedDeltaTime per physics step, clamped to 1, so rising from 0 takes about one
        // second of physics time.
        while (squeeze <= 1.0f)
        {
            squeeze += Time.fixedDeltaTime;
            if (squeeze > 1.0f)
            {
                squeeze = 1.0f;
            }
            yield return new WaitForFixedUpdate();
        }
    }
}
