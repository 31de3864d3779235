/*
 * Renders a top-down chart camera on demand and keeps that camera's pose in the scene's save data.
 * On load, the camera's position, size and rotation are read from JSON, and on save they are
 * written back, with position relative to GameSceneRoot. Callers either move the camera over a
 * position and heading or change the zoom, and each path ends in TakeSnapshotOfWorld. That method
 * activates this object, the ocean plane and the boat marker only around a single manual Render
 * call.
 */
using UnityEngine;


public class NauticalChart : MonoBehaviour {
	public GameObject GameSceneRoot;
	public Camera MyCamera;
	public GameObject OceanPlane;
	public GameObject BoatShape;
	private float InitialSize;


	public static NauticalChart Instance { get; private set; }
	private void Start() {
		Instance = this;
		SOLVIRAScene.onNotification += Scene_OnNotification;
		// The object stays inactive between snapshots; TakeSnapshotOfWorld switches it on only
		// while rendering.
		gameObject.SetActive(false);
	}

	void OnDestroy() {
		SOLVIRAScene.onNotification -= Scene_OnNotification;
	}

	void Scene_OnNotification(SOLVIRAScene.Message msg, SOLVIRAScene scene, SimpleJSON.JSONNode N) {
		switch(msg) {
			case SOLVIRAScene.Message.HasLoaded:
				// The stored position is an offset from GameSceneRoot, matching the subtraction
				// done on WillSave.
				MyCamera.transform.position = GameSceneRoot.transform.position + N["ChartCamera"]["Position"].AsVector;
				// InitialSize is the base that SetZoom scales from.
				InitialSize = MyCamera.orthographicSize = N["ChartCamera"]["Size"].AsFloat;
				MyCamera.transform.eulerAngles = N["ChartCamera"]["Rotation"].AsVector;
				TakeSnapshotOfWorld();
				break;
			case SOLVIRAScene.Message.WillSave:
				N["ChartCamera"] = new SimpleJSON.JSONClass();
				N["ChartCamera"]["Position"].AsVector = MyCamera.transform.position - GameSceneRoot.transform.position;
				N["ChartCamera"]["Size"].AsFloat = MyCamera.orthographicSize;
				N["ChartCamera"]["Rotation"].AsVector = MyCamera.transform.eulerAngles;
				break;
		}
	}

	public void TakeSnapshotOfWorldAt(Vector3 position, float heading, float lerp = 0.2f) {
		// Only x and z follow the target; the camera keeps its current height.
		MyCamera.transform.position = new Vector3(position.x, MyCamera.transform.position.y, position.z);
		
		Quaternion rot = Quaternion.Euler(
			MyCamera.transform.eulerAngles.x,
			heading,
			MyCamera.transform.eulerAngles.z
		);
		// Only the yaw is replaced, and the rotation eases toward it: with lerp 0.2, each call
		// covers a fifth of the remaining angle.
		MyCamera.transform.rotation = Quaternion.Lerp(MyCamera.transform.rotation, rot, lerp);
		
		TakeSnapshotOfWorld();
	}

	public void SetZoom(float v) {
		// The size grows with the square of v+0.5: v=0 gives 0.25×InitialSize, v=0.5 gives 1×, and
		// v=1 gives 2.25×.
		MyCamera.orthographicSize = InitialSize * Mathf.Pow(v + 0.5f, 2);
		TakeSnapshotOfWorld();
		Signal.Fire("plotter-zoom-tap");
	}

	public void TakeSnapshotOfWorld() {
		gameObject.SetActive(true);
		OceanPlane.SetActive(true);
		BoatShape.SetActive(true);
		
		// The marker sits at height 1 over the player's horizontal position and copies the
		// player's yaw.
		BoatShape.transform.position = new Vector3(Player.instance.transform.position.x, 1, Player.instance.transform.position.z);
		BoatShape.transform.eulerAngles = new Vector3(BoatShape.transform.eulerAngles.x, Player.instance.transform.eulerAngles.y, BoatShape.transform.eulerAngles.z);
		
		MyCamera.Render();
		
		// Switching everything back off restores the inactive state that Start set.
		BoatShape.SetActive(false);
		OceanPlane.SetActive(false);
		gameObject.SetActive(false);
	}
}
