/*
 * Sends named custom events to Unity Analytics, substituting an empty parameter dictionary when
 * the caller passes no data.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class AppAnalytics : MonoBehaviour {

    public static void Report (string msg, Dictionary<string,object> data = null) {

        if (data == null) data = new Dictionary<string, object>();
        AnalyticsEvent.Custom(msg, data);

    }

    private void Start () {

    }

}
