/*
 * Shows a localized loading indicator while network requests are pending and hides it when none
 * are.
 */
using UnityEngine;
using TMPro;

public class UINetwork : MonoBehaviour {
	private TextMeshProUGUI tmpro;
	
	void Start() {
		tmpro = GetComponentInChildren<TextMeshProUGUI>();
		NetRequest.onNotification += NetRequest_OnNotification;
		gameObject.SetActive(false);
	}
	
	void OnDestroy() {
		NetRequest.onNotification -= NetRequest_OnNotification;
	}
	
	private void NetRequest_OnNotification(NetRequest.Message msg, int pendingCount) {
		// The count is filled in only when more than one request is pending; a single request gets
		// an empty argument.
		tmpro.text = Localization.StringForKey("network.loading", new string[] { 	pendingCount > 1 ? pendingCount.ToString() : string.Empty});
		gameObject.SetActive(pendingCount > 0);
	}
}
