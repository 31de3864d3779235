/*
 * Sizes a UI chart panel from a list of layout presets, advancing to the next preset on each
 * click. While enabled, it asks NauticalChart every RefreshRate seconds to re-render around the
 * player's position and heading. A zoom slider, shown only for presets after the first, forwards
 * its value to NauticalChart.SetZoom.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class Plotter : MonoBehaviour {
	public float RefreshRate = 1;
	public float RotationLerp = 0.5f;
	public GameObject ZoomSlider;
	public PlotterSettings[] settings;
	private int currSetting;
	private Coroutine _update;

	private int MyTouchOwner;
	
	private void Start() {
		MyTouchOwner = MultiTouchControl.GetNextOwnerId();
		MultiTouchControl.onNotification += MultiTouchControl_OnNotification;
	}
	private void OnDestroy() {
		MultiTouchControl.onNotification -= MultiTouchControl_OnNotification;
	}
	private void MultiTouchControl_OnNotification(MTouch mtouch) {
	}

	public void OnEnable() {
		// The current preset index survives disable and enable, so it is re-applied here.
		ApplySetting(currSetting);
		StartCoroutine(UpdateChart());
	}
	void ApplySetting(int idx){
		RectTransform myRect = GetComponent<RectTransform>();

		myRect.localScale = settings[idx].scale;
		myRect.sizeDelta = settings[idx].size;
		myRect.anchoredPosition = settings[idx].position;

		// Preset 0 hides the zoom slider.
		ZoomSlider.SetActive(idx > 0);
	}

	IEnumerator UpdateChart() {
		while(true) {
			yield return new WaitForSeconds(RefreshRate);
			
			// The lerp factor is RefreshRate×RotationLerp; with the defaults 1 and 0.5, the chart
			// turns halfway toward the player's heading each second.
			NauticalChart.Instance.TakeSnapshotOfWorldAt(Player.instance.transform.position, Player.instance.transform.eulerAngles.y, RefreshRate * RotationLerp);
		}
	}

	public void OnClick() {
		currSetting += 1;
		// After the last preset, the index wraps back to the first.
		if (currSetting >= settings.Length) {
			currSetting = 0;
		}
		ApplySetting(currSetting);
		Signal.Fire("plotter-tap");
	}

	public void OnZoomChange(float v) {
		NauticalChart.Instance.SetZoom(v);
	}
}

[System.Serializable]
public class PlotterSettings {
	/// <summary>
	/// The position is assigned to anchoredPosition, a Vector2, so its z is dropped.
	/// </summary>
	public Vector3 position;
	public Vector3 scale;
	public Vector2 size;
}
