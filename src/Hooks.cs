/*
 * Maps signal names to action lists from the "Hooks" config. For each Signal notification whose
 * name has an entry with Exec, it builds a SignalPayloadDispatch and runs it. It subscribes in
 * Start and unsubscribes in OnDestroy.
 */
using UnityEngine;
using SimpleJSON;

public class Hooks : MonoBehaviour {
	JSONNode data;

	void Start ()
	{
		Signal.onNotification += Signal_OnNotification;
		data = JSON.Parse(Config.Load("Hooks", false));
	}

	void OnDestroy() {
		Signal.onNotification -= Signal_OnNotification;
	}

	private void Signal_OnNotification(string msg, ISignalPayload payload = null ) {

		JSONNode n = data[msg];
		if (n == null)
			return;

		if (n["Exec"] != null) {
			SignalPayloadDispatch d = SignalPayloadDispatch.CreateFromJSON(n["Exec"].AsArray);
			d.Execute();
		}
	}
}
