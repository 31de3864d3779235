// Stand-in for Unity Analytics (UnityEngine.Analytics): each event is written as one line to the log, nothing is sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class AnalyticsEvent
	{
		public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null)
		{
			string data = eventData == null ? "" : string.Join(", ", eventData.Select(e => e.Key + "=" + e.Value));
			Debug.Log("Analytics: " + customEventName + " {" + data + "}");
			return AnalyticsResult.Ok;
		}
	}
}
