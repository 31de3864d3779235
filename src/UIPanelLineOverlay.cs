/*
 * Keeps a set of action buttons on the overlay. There is a spawn button for each line intention
 * LineManager reports as added, and a release button for each player rope reported as spawned. The
 * buttons are held in lineActions and matched to later notifications by guid. Any add or remove
 * queues arrange, which waits for end of frame, then sorts the buttons and stacks them in columns,
 * calls Setup on each and restarts the _update coroutine. That coroutine refreshes one button
 * every 0.05 seconds. sync is cleared whenever the list changes, so a running update pass stops
 * before it walks a modified list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

////////////////////////////////////////////////////////////////////////////////

abstract class LineActionObj
{
	public string guid;
	public int idx;
	public float direction;
	public GameObject uiObj;
	/// <summary>
	/// Column x position; buttons with equal pos are stacked vertically by _arrange.
	/// </summary>
	public float pos;
	
	private UILineAction _uila;
	/// <summary>
	/// Fetches the UILineAction component on first use once uiObj is set, and caches it.
	/// </summary>
	protected UILineAction uila
	{
		get { 
			if (_uila == null && uiObj != null) {
				_uila = uiObj.GetComponent<UILineAction>();
			} 
			return _uila; 
		}
	}
	
	public void SendMessage(string msg)
	{
		// Sends the message only to an object that is active in the hierarchy, and discards any
		// exception it raises.
		try { if (uiObj && uiObj.activeInHierarchy) uiObj.SendMessage(msg); } catch (Exception) { }
	}

	public virtual void Setup(BoatFloat activeBoat)
	{
	}

	public virtual void Update(BoatFloat activeBoat)
	{
	}

};

class LineActionObjSpawn : LineActionObj
{
	public LineIntention playerLine;

	public override void Setup(BoatFloat activeBoat)
	{
		// The click callback spawns this line. The label callback adds a distance only while the
		// desired mount point is in range.
		uila.Setup(
			idx,
			direction,
			(float idx) => { LineManager.instance.SpawnLine(playerLine); },
			playerLine.GetIndexAsString,
			buildDistanceLabel,
			null
		);
		HelpController.RunChapter("SpawnButton", false);
	}

	private string buildDistanceLabel()
	{
		float distance = playerLine.distanceToMountPoint;
		return playerLine.isDesiredMountPointInRange ? WorldTool.Length_WorldToReal_Labeled(distance, "F1") : string.Empty;
	}

	public override void Update(BoatFloat activeBoat)
	{
		// Turns the arrow by the line direction relative to the boat's current yaw.
		uila.UpdateTransform(direction - activeBoat.transform.eulerAngles.y);
	}

}

class LineActionObjRelease : LineActionObj
{
	public Rope rope;

	public override void Setup(BoatFloat activeBoat)
	{
		uila.Setup(
			idx,
			direction,
			(float idx) => { RopeControl.ToggleForRope(rope); },
			rope.GetIndexAsString,
			null,
			rope
		);
		HelpController.RunChapter("ReleaseButton", false);
	}
	public override void Update(BoatFloat activeBoat)
	{
		// Derives the arrow angle from the rope's direction, pointing from end A to end B, by
		// negating the look rotation's yaw.
		Matrix4x4 lookat = Matrix4x4.LookAt(rope.gobA.transform.position, rope.gobB.transform.position, Vector3.up);
		direction = -lookat.rotation.eulerAngles.y;
		uila.UpdateTransform(direction);
	}
}

////////////////////////////////////////////////////////////////////////////////

public class UIPanel_LineOverlay : UIPanel
{
	public static UIPanel_LineOverlay Instance;

	List<LineActionObj> lineActions;
	BoatFloat activeBoat;
	public float xOffsetLeft;
	public float xOffsetright;
	public float yOffset;
	public float spacing = 50;

	bool sync;

	/// <summary>
	/// Reads Instance, so it needs Start to have run first.
	/// </summary>
	public static int NumberOfSpawnLineActions()
	{
		int r = 0;
		foreach (LineActionObj lao in Instance.lineActions)
		{
			if (lao is LineActionObjSpawn) r++;
		}
		return r;
	}

	void Start()
	{
		Instance = this;
		LineManager.onNotification += lineNotification;
		Rope.onNotification += ropeNotification;
		BoatFloat.onNotification += boatNotification;
		AppControl.onNotification += AppControl_OnNotification;
		lineActions = new List<LineActionObj>();
	}

	void AppControl_OnNotification(AppControl.AppMessage message)
	{
		switch (message)
		{
			case AppControl.AppMessage.GameEnded:
				// At game end, every button is destroyed. Clearing sync ends the running update
				// pass before it touches the emptied list.
				foreach (LineActionObj lao in lineActions)
				{
					GameObject.Destroy(lao.uiObj);
				}
				lineActions.Clear();
				sync = false;
				break;
		}
	}

	void boatNotification(BoatMessage msg, BoatFloat boat)
	{
		switch (msg)
		{
			case BoatMessage.Spawned:
				activeBoat = boat;
				break;
		}
	}


	protected override void SetupContent() { }
	protected override void HasBeenActivated() { }
	protected override void WillResign() { }

	void OnDestroy()
	{
		LineManager.onNotification -= lineNotification;
		Rope.onNotification -= ropeNotification;
		BoatFloat.onNotification -= boatNotification;
		AppControl.onNotification -= AppControl_OnNotification;
	}


	void _arrange()
	{
		// The string form matches the StartCoroutine("_update") below. Updates are halted while
		// every button is set up again.
		StopCoroutine("_update");

		float newOfs = 0;
		float lastPos = -100000000;

		// Orders buttons by column, then by index. The comparer never returns 0.
		lineActions.Sort((LineActionObj a, LineActionObj b) => {
			return a.pos < b.pos ? -1 : a.pos > b.pos ? 1 : a.idx < b.idx ? -1 : 1;
		});

		foreach (LineActionObj lao in lineActions)
		{
			// The first button of each new column starts at yOffset, and each later button in that
			// column sits spacing higher. With yOffset 10 and spacing 50, a column holds buttons
			// at 10, 60 and 110.
			if (lao.pos > lastPos)
			{
				newOfs = yOffset;
				lastPos = lao.pos;
			}
			lao.uiObj.transform.SetParent(transform);
			lao.uiObj.transform.localScale = new Vector3(1, 1, 1);
			lao.uiObj.transform.localPosition = new Vector3(lastPos, newOfs, 0);
			lao.Setup(activeBoat);
			newOfs += spacing;
		}

		StartCoroutine("_update");
	}

	/// <summary>
	/// Waits 0.05 s before each button, so with 4 buttons each one is refreshed about every 0.2 s.
	/// The break happens before the enumerator advances, so a list changed during the wait ends the
	/// pass, and the outer loop starts a new one. The coroutine ends once the list is empty.
	/// </summary>
	IEnumerator _update()
	{
		while (lineActions.Count > 0) {
			sync = true;
			foreach (LineActionObj lao in lineActions)
			{
				yield return new WaitForSeconds(0.05f);
				if (!sync) break;
				lao.Update(activeBoat);
			}
		}
	}

	void ropeNotification(Rope.Message msg, Rope rope)
	{
		// Only the player's ropes get buttons.
		if (rope.owner != Rope.Owner.Player) return;

		switch (msg)
		{
			case Rope.Message.unspawn:
			case Rope.Message.lengthChanged:
			case Rope.Message.adaptBegin:
			case Rope.Message.adaptTooHard:
			case Rope.Message.adaptFailed:
			case Rope.Message.adaptOk:
			case Rope.Message.connectingDone:
			case Rope.Message.connectingFailed:
			{
				LineActionObjRelease lao = (LineActionObjRelease)findByGuid(rope.guid);
				if (lao != null)
				{
					var uila = lao.uiObj.GetComponent<UILineAction>();
					uila.OnRopeMessage(msg, rope);
				}
				break;
			}
			case Rope.Message.spawned:
			{
				var element = (LineActionObjSpawn)findByGuid(rope.guid);
				if (element != null)
				{
					// When a rope comes from a spawn button, the arrow that made that intention is
					// passed back to the line panel's selectDirection, which toggles its pick.
					UIPanel_Line.Instance.selectDirection(element.playerLine.uiLine);
				}

				LineActionObjRelease lao = new LineActionObjRelease()
				{
					rope = rope,
					guid = rope.guid,
					uiObj = GameObject.Instantiate(Resources.Load<GameObject>("DynamicPrefabs/UILineAction2")),
					idx = rope.GetIndex(),
					pos = xOffsetright
				};
				lao.uiObj.name = "LineActionRelease-" + lao.idx;
				lao.SendMessage("setUsable");
				sync = false;
				lineActions.Add(lao);
				// Layout runs only while this panel is active and enabled.
				if (this.isActiveAndEnabled) StartCoroutine(arrange());

				var uila = lao.uiObj.GetComponent<UILineAction>();
				uila.OnRopeMessage(msg, rope);
					break;
			}
			case Rope.Message.removed:
			{
				var lao =(LineActionObjRelease)findByGuid(rope.guid);
				if (lao != null)
				{
					var uila = lao.uiObj.GetComponent<UILineAction>();
					uila.OnRopeMessage(msg, rope);
					GameObject.Destroy(lao.uiObj);
					sync = false;
					lineActions.Remove(lao);
				}
				// Runs even when no button matched, so the remaining buttons are laid out again.
				if (this.isActiveAndEnabled) StartCoroutine(arrange());
				break;
			}

		}
	}

	void lineNotification(LineManager.LineMessage msg, LineManager lineManager, LineIntention playerLine = null)
	{
		switch (msg)
		{
			case LineManager.LineMessage.added:
			{
				LineActionObjSpawn lao = new LineActionObjSpawn()
				{
					idx = playerLine.idx,
					guid = playerLine.guid,
					direction = playerLine.direction,
					playerLine = playerLine,
					uiObj = GameObject.Instantiate(Resources.Load<GameObject>("DynamicPrefabs/UILineAction")),
					pos = xOffsetLeft
				};
				lao.uiObj.name = "LineActionSpawn-" + lao.idx;
				sync = false;
				lineActions.Add(lao);
				if (this.isActiveAndEnabled) StartCoroutine(arrange());
				break;
			}
			case LineManager.LineMessage.removed:
			{
				var lao = (LineActionObjSpawn)findByGuid(playerLine.guid);
				if (lao != null)
				{
					// Releases the mount-point annotation that the inRange case clamped.
					if (lao.playerLine.desiredMountPoint != null)
					{
						Annotation.instance.UnclampFromTransform(lao.playerLine.desiredMountPoint.GameObject.transform);
					}
					GameObject.Destroy(lao.uiObj);
					sync = false;
					lineActions.Remove(lao);
				}
				if (this.isActiveAndEnabled) StartCoroutine(arrange());
				break;
			}
			case LineManager.LineMessage.inRange:
			{
				var lao = (LineActionObjSpawn)findByGuid(playerLine.guid);
				if (lao != null)
				{
					if (lao.playerLine.desiredMountPoint != null)
					{
						// Marks the in-range mount point with a sphere labelled with the button
						// index.
						AnnotationClamp ac = Annotation.instance.ClampToTransform(lao.playerLine.desiredMountPoint.GameObject.transform, Annotation.ObjectType.Sphere);
						ac.SetLabel(lao.idx.ToString());
					}
					lao.SendMessage("setUsable");
					lao.SendMessage("BlinkingOn");
				}
				break;
			}
			case LineManager.LineMessage.outOfRange:
			{
				var lao = (LineActionObjSpawn)findByGuid(playerLine.guid);
				if (lao != null)
				{
					if (lao.playerLine.desiredMountPoint != null)
					{
						Annotation.instance.UnclampFromTransform(lao.playerLine.desiredMountPoint.GameObject.transform);
					}
					lao.SendMessage("setUnusable");
					lao.SendMessage("BlinkingOff");
				}
				break;
			}
		}
	}

	LineActionObj findByGuid(string guid)
	{
		foreach (LineActionObj la in lineActions)
		{
			if (la.guid == guid) return la;
		}
		return null;
	}

	bool _arranging;
	/// <summary>
	/// The _arranging flag merges several list changes made in one frame into a single layout pass
	/// at end of frame.
	/// </summary>
	IEnumerator arrange()
	{
		if (_arranging) { yield break; }
		_arranging = true;
		yield return new WaitForEndOfFrame();
		_arrange();
		_arranging = false;

	}
}

////////////////////////////////////////////////////////////////////////////////

public class UIPanel_Overlay : UIPanel
{
	protected override void SetupContent()
	{
	}
	protected override void HasBeenActivated()
	{
	}

	protected override void WillResign() { }
	/// <summary>
	/// Leaves every panel hook empty, including the enable animation.
	/// </summary>
	protected override void OnEnabledAnimation() { }
}
