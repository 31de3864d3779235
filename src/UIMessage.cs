/*
 * Queues localized messages and shows them one at a time in a centered box, a top bar or a help
 * bubble, with an optional animated pointer at a named scene object. The static Display methods
 * build a MessageItem, place it in the shared queue and start the Display coroutine when nothing
 * is showing. That coroutine always works on the head item and waits for its timer or a dismissal,
 * then removes it and moves on. Dismissal comes from Dismiss calls, scene loads, or a Signal whose
 * name matches the item's dismissSignal. Start must run before any static call, since all of them
 * go through the single instance it stores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIMessage : MonoBehaviour {
	private static UIMessage _instance = null;
	
	public GameObject UICentered;
	public GameObject UITop;
	public GameObject UIHelpBubbleCentered;
	public GameObject UIHelpBubbleRight;
	public GameObject UIHelpBubbleLeft;
	public GameObject HelpPointer;

	public enum MessageType {
		Centered, Help, Top, HelpChapter
	}
	
	public enum MessageLocation {
		Center, Right, Left
	}
	
	/// <summary>
	/// One queued message; _Display sets modal when no positive duration is given, so the item
	/// waits for dismissal instead of a timer.
	/// </summary>
	public class MessageItem {
		public string key = null;
		public float duration;
		public bool modal = false;		// Wartet auf Okay-Button
		public string[] args = null;
		public float postWait = 0f;
		public MessageType messageType;
		public string pointTo = null;
		/// <summary>
		/// Compared with the 'name-payloadName' string built in Signal_OnNotification; a non-null
		/// value also keeps the help bubble's button disabled.
		/// </summary>
		public string dismissSignal = null;
		public bool shouldDismiss = false;
		public MessageLocation location = MessageLocation.Center;
		public SignalPayloadDispatch dispatcher = null;
		public string Chapter = null;		// Only used with signal-message
	}

	public List<MessageItem> queue;
	public bool isVisible;
	private UIPanel panelThatWasActive;
	
	/// <summary>
	/// UI object of the item now shown; ButtonOK and ModalBlock search its children by name on each
	/// access.
	/// </summary>
	private GameObject TargetUI;

	private GameObject ButtonOK 		{ get {  return WorldTool.FindGameObjectInChildren(TargetUI, "ButtonOK"); } }
	private GameObject ModalBlock 		{ get {  return WorldTool.FindGameObjectInChildren(TargetUI, "Modal.Block"); } }

	private static bool _pause = false;

	void Start() {
		_instance = this;
		if (UICentered.activeSelf) UICentered.SetActive(false);
		queue = new List<MessageItem>();
		HelpPointer.transform.parent.gameObject.SetActive(true);
		HelpPointer.SetActive(false);
		UIHelpBubbleCentered.SetActive(false);
		UIHelpBubbleRight.SetActive(false);
		UIHelpBubbleLeft.SetActive(false);
		_pointerOrigin = HelpPointer.transform.position;

		SOLVIRAScene.onNotification 			+= Scene_OnNotification;
		Signal.onNotification 				+= _instance.Signal_OnNotification;
	}
	
	void OnDestroy() {
		SOLVIRAScene.onNotification 			-= Scene_OnNotification;
		Signal.onNotification 				-= _instance.Signal_OnNotification;
	}
	
	/// <summary>
	/// A finished scene load drops all queued messages and flags the current one for dismissal.
	/// </summary>
	void Scene_OnNotification(SOLVIRAScene.Message msg, SOLVIRAScene scene, SimpleJSON.JSONNode N) {
		switch (msg) {
		case SOLVIRAScene.Message.HasLoaded:
			DismissAll();
			break;
		}
	}

	/// <summary>
	/// Pausing hides the current UI and pointer at once but leaves the queue untouched; the Display
	/// loop waits on the flag itself.
	/// </summary>
	public static void Pause(bool b) {
		_pause = b;
		if (b && _instance.TargetUI != null) {
			_instance.TargetUI.SetActive(false);
			_instance.HelpPointer.SetActive(false);
		}
	}
	
	public static void DismissCurrent() {
		_instance.Dismiss();
	}

	/// <summary>
	/// Example: with the current item at queue index 0, active gives index 1, so the next insert
	/// lands right behind it; if the current item was already removed, IndexOf gives -1 and the
	/// index becomes 0, meaning append.
	/// </summary>
	public static void SetInsertionAfterCurrent(bool active, bool urgent = false) {
		// Points the next insert just behind the current item, or back to the end when not active.
		// Urgent cuts the current item's wait after dismissal to 0.1 s so the inserted one follows
		// quickly.
		_instance._insertionIdx = active && _instance._currItem != null ? _instance.queue.IndexOf(_instance._currItem)+1 : 0;
		if (urgent && _instance._currItem != null) _instance._currItem.postWait = 0.1f;
	}
	
	/// <summary>
	/// Help messages skip the after-current placement, so they go wherever _insertionIdx currently
	/// points, which is the end unless SetInsertionAfterCurrent was called.
	/// </summary>
	public static MessageItem DisplayHelp(string key, float duration = 0, params string[] args) {
		return _Display(MessageType.Help, key, duration, args, false);
	}
	
	public static MessageItem DisplayCentered(string key, params string[] args) {
		return _Display(MessageType.Centered, key, 0f, args, true);
	}
	
	public static MessageItem DisplayCentered(string key, float duration= 0, params string[] args) {
		return _Display(MessageType.Centered, key, duration, args, true);
	}

	public static MessageItem DisplayTop(string key, float duration = 0, params string[] args) {
		return _Display(MessageType.Top, key, duration, args, true);
	}
	
	private static MessageItem _Display(MessageType type, string key, float duration = 0, string[] args = null, bool afterCurrent = false) {
		// Compares with the last entry and hands back the existing item instead of queueing a
		// duplicate key.
		if (_instance.queue.Count > 0) {			// Not two equal messages in a row
			MessageItem last = _instance.queue[_instance.queue.Count-1];
			if (last.key == key) return last;
		}
		// Centered and Top messages go right behind the current one, then the index is reset to 0
		// so later Help messages append again.
		if (afterCurrent) SetInsertionAfterCurrent(true, false);
		MessageItem newItem 	= new MessageItem();
		newItem.messageType 	= type;
		newItem.key				= key;
		newItem.args 			= args;
		if (duration > 0f) {
			newItem.duration 		= duration;
		} else
			newItem.modal = true;

		
		// Clamps a stale index. Example: for queue [A, B], index 1 gives [A, new, B] and moves the
		// index to 2 so a second insert follows the first; index 0, or a one-item queue clamped to
		// 0, appends.
		if (_instance._insertionIdx >= _instance.queue.Count) _instance._insertionIdx = _instance.queue.Count-1;
		if (_instance._insertionIdx > 0) {
			_instance.queue.Insert(_instance._insertionIdx, newItem);
			_instance._insertionIdx++;
		} else
			_instance.queue.Add(newItem);

		if (afterCurrent) SetInsertionAfterCurrent(false, false);

		if (!_instance.isVisible) {
			_instance.StopCoroutine("Display");
			_instance.StartCoroutine("Display");
		}
		return newItem;
	}
	
	public void Dismiss() {
		if (_currItem != null) _currItem.shouldDismiss = true;
 	}
	
	public void DismissAllWithMessage() {
		StartCoroutine(_DismissAllWithMessage());
	}
	IEnumerator _DismissAllWithMessage() {
		DismissAll();
		yield return new WaitForSeconds(0.1f);
		DisplayTop("msg.help.abort", 1);
	}
	
	public void DismissAll() {
		queue.Clear();
		Dismiss();
	}
	
	public static void Reset() {
		_instance.DismissAll();
	}

	private MessageItem _currItem;
	private int _insertionIdx = 0;
	private Coroutine __pointTo;
	private Vector3 _pointerOrigin;
	/// <summary>
	/// Runs while the queue has items, always taking queue[0]; each item is removed when it ends,
	/// except HelpChapter items, whose branch clears the whole queue before running the chapter.
	/// </summary>
	IEnumerator Display() {
		isVisible = true;
		yield return new WaitForSecondsRealtime(0.05f);
		if (_pointerOrigin.x < 1f) UIHelpBubbleCentered.transform.position = _pointerOrigin;
		_currItem = null;
		TargetUI = null;
		while (queue.Count > 0) {
			// While paused, the loop holds before taking the next item; after release it waits 5 s
			// more and checks again.
			while (_pause) {
				Debug.Log("PAUSE");
				while (_pause) yield return new WaitForSecondsRealtime(0.5f);
				Debug.Log("PAUSE ?");
				yield return new WaitForSecondsRealtime(5f);
			}
			Debug.Log("NEXT");
			MessageItem m = queue[0];
			// Listeners get the item's Chapter; an empty string is sent once the queue runs out.
			Signal.Fire("uimsg", new UIMessageSignal(m.Chapter));
			_currItem = m;
			HelpPointer.SetActive(false);
			if (m.dispatcher != null) m.dispatcher.Execute();
			
			switch (m.messageType) {
			case MessageType.Centered:
				TargetUI = UICentered;
				break;
			case MessageType.Top:
				TargetUI = UITop;
				break;
			case MessageType.Help:
				switch (m.location) {
				case MessageLocation.Right:
					TargetUI = UIHelpBubbleRight; break;
				case MessageLocation.Left:
					TargetUI = UIHelpBubbleLeft; break;
				default:
					TargetUI = UIHelpBubbleCentered; break;				
				}
				if (m.pointTo != null) {
					if (__pointTo != null) StopCoroutine(__pointTo);
					
					GameObject obj = GameObject.Find(m.pointTo);
					if (obj != null) {
						__pointTo = StartCoroutine(_PointTo(obj.transform));
					} else
						Debug.LogWarning("Cannot find help target: "+m.pointTo);
				}
				Button button = TargetUI.GetComponentInChildren<Button>();
				if (button != null) {
					// Example: a 5 s help with no dismissSignal gets a clickable button; a 2 s
					// one, or any signal-dismissed one, does not.
					button.enabled = (m.duration > 2f && m.dismissSignal == null);
					button.gameObject.GetComponent<Image>().enabled = button.enabled;
				}
				break;
				
			case MessageType.HelpChapter:
				// Shows nothing: with TargetUI null no wait happens, and after postWait the queue
				// is cleared and the chapter named by key runs.
				m.shouldDismiss = true; 
				TargetUI = null;
				break;
			}
			if (TargetUI != null) {
				if (m.key != null) {
					TargetUI.GetComponentInChildren<TextMeshProUGUI>().text = Localization.StringForKey(m.key, m.args);
					if (!TargetUI.activeSelf) {
						TargetUI.SetActive(true);
					}
				}
				// Modal items blur the camera, hide open non-sticky panels (the last one is shown
				// again on dismissal), pause the simulation and show the OK button and input
				// block.
				if (m.modal) {
					CameraControl.Blur();
					UIPanel closedPanel = UIPanel.DeactivateAll();
					if (closedPanel != null) panelThatWasActive = closedPanel;
					AppControl.PauseSimulation();
					_instance.ButtonOKActive(true);
					_instance.ModalBlockActive(true);
					do {
						yield return new WaitForSecondsRealtime(0.06f);		// just for speed up
						if (m.shouldDismiss) {
							if (panelThatWasActive != null) panelThatWasActive.Show();
							if (queue.Count > 0) queue.RemoveAt(0);
							TargetUI.SetActive(false);
							HelpPointer.SetActive(false);
							AppControl.ResumeSimulation();
							CameraControl.Unblur();
							yield return new WaitForEndOfFrame();
						}
					} while (!m.shouldDismiss);
				} else {
					ButtonOKActive(false);
					ModalBlockActive(false);
					float _t0 = Time.realtimeSinceStartup;
					float _endTime = _t0 + m.duration;
					while (Time.realtimeSinceStartup < _endTime) {
						yield return new WaitForSecondsRealtime(0.06f);		// just for speed up
						if (m.shouldDismiss) {
							// Example: a Dismiss at 0.5 s is cleared and ignored; one at 1.2 s
							// ends the item early.
							if (Time.realtimeSinceStartup > _t0 + 1) break;
							m.shouldDismiss = false;
						}
					}
					TargetUI.SetActive(false);
					HelpPointer.SetActive(false);
					if (queue.Count > 0) queue.RemoveAt(0);
				}
			}
			if (_currItem != null) yield return new WaitForSecondsRealtime(_currItem.postWait);
			
			switch (m.messageType) {
			case MessageType.HelpChapter:
				queue.Clear();
				HelpController.RunChapter(m.key, true);
				break;	
			}
		}
		_currItem = null;
		isVisible = false;
		Signal.Fire("uimsg", new UIMessageSignal(string.Empty));
	}
	
	private void ButtonOKActive( bool b) {
		GameObject go = ButtonOK;
		if (go)
			go.SetActive( b);
	}
	
	private void ModalBlockActive( bool b) {
		GameObject go = ModalBlock;
		if (go)
			go.SetActive( b);
	}
	
	/// <summary>
	/// Example: signal 'panel-show' with a UIPanel payload named Settings becomes
	/// 'panel-show-Settings', which dismisses a current item whose dismissSignal is exactly that.
	/// </summary>
	void Signal_OnNotification(string msg, ISignalPayload payload) {
		if (payload != null) msg = msg + "-" + payload.GetName();
		if (_currItem != null && _currItem.dismissSignal == msg) {
			_currItem.shouldDismiss = true;
		}
	}
	
	/// <summary>
	/// Eases the pointer a quarter of the remaining distance every 0.05 s of scaled time until it
	/// is within about 1.41 units, tilted 50 or 130 degrees by which side of the origin the target
	/// lies. It then wiggles forever: amplitude 15 shrinks 5% per step, stops after 53 steps (about
	/// 2.65 s) at 1 or less, then pauses 5 s.
	/// </summary>
	IEnumerator _PointTo(Transform target) {
		float interval = 0.05f;
		Transform hp = HelpPointer.transform;
		HelpPointer.SetActive(true);
		Transform inner = hp.GetChild(0);
		inner.localPosition = Vector3.zero;
		Quaternion targetQ = Quaternion.Euler(0, 0, target.position.x > _pointerOrigin.x ? 50 : 130);
		while ((hp.position - target.position).sqrMagnitude > 2f) {
			yield return new WaitForSeconds(interval);
			hp.position = Vector3.Lerp(hp.position, target.position, interval*5f);
			hp.localRotation = Quaternion.Lerp(hp.localRotation, targetQ, interval*5f);
		}
		while (true) {
			float amp = 15;
			float phase = 0;
			float phaseStep = 0.8f;
			while (amp > 1) {
				inner.localPosition = new Vector3(Mathf.Sin(phase)*amp, 0, 0);
				yield return new WaitForSeconds(interval);
				amp *= 0.95f;
				phase += phaseStep;
			}
			yield return new WaitForSecondsRealtime(5f);
		}
	}
}

/// <summary>
/// Payload of the 'uimsg' signal; its name is always 'UIMessage'.
/// </summary>
public class UIMessageSignal: ISignalPayload {
	public string Chapter;
	
	public UIMessageSignal(string _chapter) {
		Chapter = _chapter;
	}
	
	public string GetName() {
		return "UIMessage";
	}
}
