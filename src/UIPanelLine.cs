/*
 * Builds a panel of arrow buttons, one for each direction of each player mount point, placed in a
 * top-down projection of the boat, and lets the player pick lines by tapping arrows in order. Each
 * tap updates the pick ranks kept in UILine.selectIdx. It then clears LineManager's line
 * intentions and adds one back for each picked arrow, in rank order. Arrows are built on the first
 * activation and reused until the scene reports it will unload, or on every activation when
 * FreshCleanDebug is set. While the panel is open, multi-touch control is off and the overlay
 * panel is kept active; both are restored when it resigns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

////////////////////////////////////////////////////////////////////////////////

public class UILine
{
	public GameObject uiObj;
	public float direction;
	public MountPointInfo mountPointInfo;
	/// <summary>
	/// Zero means not picked; positive values give the pick order, with 1 the oldest.
	/// _selectDirection keeps the picked ranks contiguous from 1 up to
	/// Player.instance.MaxNumberOfLines.
	/// </summary>
	public int selectIdx;
	public int myTouch = -1;
	
	public void SetSelected(bool active)
	{
		uiObj.GetComponent<UiLineArrow>().SetSelected(active);
	}
	/// <summary>
	/// Shows the arrow as selected exactly when it holds a positive rank.
	/// </summary>
	public void SetSelected()
	{
		uiObj.GetComponent<UiLineArrow>().SetSelected(selectIdx > 0);
	}
	
}


public class UIPanel_Line : UIPanel_BoatTop
{
	List<UILine> uiLines ;

	public float scale = 300f;
	public float xyRatio = 0.3f;
	public float yOffset = 0.2f;
	public float size = 1f;
	
	public UIPanel LinePanelOverlay;
	public bool FreshCleanDebug;

	private int MyTouchOwner;

	//---------------------------------------------------------------------------

	public static UIPanel_Line Instance { get; private set; }
	private void Start() {
		Instance = this;
	}

	protected override void SetupContent() {
		// Subscribing here lets the arrows be destroyed before a scene unload; OnDestroy removes
		// the handler.
		SOLVIRAScene.onNotification += sceneNotification;
		base.SetupContent();
	}

	private void sceneNotification(SOLVIRAScene.Message msg, SOLVIRAScene scene, SimpleJSON.JSONNode N)
	{
		switch (msg) {
		case SOLVIRAScene.Message.WillUnload: _clean(); break;
		}
	}

	//---------------------------------------------------------------------------

	protected override void HasBeenActivated() {
		base.HasBeenActivated();
		
		MultiTouchControl.SetEnabled(false);

		if (FreshCleanDebug) {
			_clean();
		}
		
		// The arrows are built only once. _clean sets the list back to null, which makes the next
		// activation rebuild them.
		if (uiLines == null) {
			uiLines = new List<UILine>();
			foreach (MountPointInfo mpi in Player.GetMountPoints()) {
				foreach (float direction in mpi.mountPoint.Directions) {
					UILine uiLine = new UILine();
					uiLine.mountPointInfo = mpi;
					uiLines.Add(uiLine);


					// The angle is mirrored by the side of the boat. For a direction of 30 the
					// arrow is rotated -60 when the mount point's x is positive, and 60 otherwise.
					uiLine.uiObj = _createSprite (
						uiLine,
						(mpi.mountPoint.GetPosition().x > 0f) ? direction-90 : -(direction-90)
					);
					uiLine.SetSelected(false);
				}
			}
		}

		LinePanelOverlay.KeepActive(true);

		Signal.Fire("line-panel-open");
	}

	void _clean() 
	{
		if (uiLines == null) return;

		foreach (UILine uiLine in uiLines)
		{
			GameObject.Destroy(uiLine.uiObj);
		}
		uiLines = null;
	
	}
	
	GameObject _createSprite(UILine uiLine, float direction) {
		GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("DynamicPrefabs/UILineArrow"));
		obj.name = "LineArrow " + uiLine.mountPointInfo.gameObject.name + " " + direction;
		obj.transform.SetParent (transform);
		uiLine.direction = direction;

		_setPosition (uiLine.mountPointInfo.mountPoint.GetPosition(), obj);

		obj.transform.localScale = new Vector3 (size, size, size);
		obj.transform.eulerAngles = new Vector3 (0, 0, direction);
		
		Button btn = obj.GetComponent<Button>();
		// Drops any listeners already on the prefab's button, so a tap calls selectDirection only,
		// with this arrow's UILine captured.
		btn.onClick.RemoveAllListeners ();
		btn.onClick.AddListener (() => {
			selectDirection(uiLine);
		});
		return obj;
	}
	
	
	void _setPosition(Vector3 pos, GameObject gob) {
		gob.transform.localPosition = transformPointOnBoatToPanelPosition(pos);
	}

	/// <summary>
	/// Scales x, shifts z by yOffset and stretches it by 1/xyRatio to get the panel y, and passes
	/// the boat height through as z. With the defaults (300, 0.3, 0.2), the boat point (1, 0.5,
	/// 0.4) maps to (300, 600, 0.5).
	/// </summary>
	public Vector3 transformPointOnBoatToPanelPosition(Vector3 pos)
	{
		return new Vector3 (
			scale * pos.x,
			scale * (pos.z + yOffset) / xyRatio,
			pos.y
		);
	}

	/// <summary>
	/// Reverses the x and panel-y mapping; the height comes from the y argument. Panel (300, 600)
	/// with y 0 gives (1, 0, 0.4).
	/// </summary>
	public Vector3 transformPanelPositionToPointOnBoat(Vector3 pos, float y = 0)
	{
		return new Vector3 (
			pos.x / scale,
			y,
			pos.y / scale * xyRatio - yOffset
		);
	}

	//---------------------------------------------------------------------------

	protected override void WillResign() {
		UIPanel.ShowStickies ();
		MultiTouchControl.SetEnabled(true);
		LinePanelOverlay.KeepActive (false);
		Signal.Fire("line-panel-close");
	}

	private void OnDestroy() {
		SOLVIRAScene.onNotification -= sceneNotification;
	}

	//---------------------------------------------------------------------------

	public void selectDirection(UILine tappedLine) {
		// Intentions are rebuilt from scratch on every tap, so LineManager always receives them in
		// rank order.
		LineManager.instance.RemoveAllLineIntentions ();
		_selectDirection (tappedLine);

		// Sorts by ascending rank, so unpicked arrows (rank 0) come first and are skipped below.
		// The comparer never returns 0.
		uiLines.Sort ((UILine x, UILine y) => {
			return (x.selectIdx < y.selectIdx) ? -1 : 1;
		});
		foreach (UILine uiLine in uiLines) {
			if (uiLine.selectIdx <= 0) { continue; } 
			LineManager.instance.AddFromUILine (uiLine);
		}				
	}

	void _selectDirection(UILine tappedLine) {
		// Tapping a picked arrow unpicks it and closes the gap. Ranks 1, 2, 3 with rank 2 tapped
		// become 1 and 2, and the old rank 3 is now rank 2.
		if (tappedLine.selectIdx > 0) {
			foreach (UILine uiLine in uiLines) {
				if (uiLine.selectIdx > tappedLine.selectIdx) {
					uiLine.selectIdx--;
				} 
			}
			tappedLine.selectIdx = 0;
			tappedLine.SetSelected ();
			return;
		} 

		int cnt = 0;
		foreach (UILine uiLine in uiLines) {
			if (uiLine.selectIdx > 0) { cnt++; }
		}
		// At the limit, the oldest pick (rank 1) is dropped and every other rank moves down one.
		// cnt loses that pick, so the new arrow takes the top rank. With a limit of 2 and ranks 1
		// and 2, the others end at 0 and 1, and the tapped arrow gets 2.
		if (cnt >= Player.instance.MaxNumberOfLines) {
			foreach (UILine uiLine in uiLines) {
				if (uiLine.selectIdx == 1) { cnt--; }
				if (uiLine.selectIdx > 0) { uiLine.selectIdx -= 1; }
				// Every arrow is redrawn because its rank may have changed.
				uiLine.SetSelected ();
			}
		}

		tappedLine.selectIdx = cnt + 1;
		tappedLine.SetSelected ();
		Signal.Fire ("line-panel-selected");
	}

	private void touchBegan(MTouch mtouch) {
	}


	/// <summary>
	/// Boat messages are received, but no case acts on them.
	/// </summary>
	protected override void GotBoatMessage(BoatMessage msg, BoatFloat obj) {
		switch (msg) {
		case BoatMessage.Forward:
		break;
		case BoatMessage.Backward:
		break;
		case BoatMessage.DestroyFenders:
		break;
		}
	}
}
