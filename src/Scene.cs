/*
 * Lists scenes from the server and loads one into the GameScene object, trying local config first
 * and then the server, and keeps the parsed JSON in _data. Activate starts coroutines that notify
 * listeners, clear the old scene, optionally merge harbour objects, place the scene root,
 * instantiate prefabs, and position the player and drone. They then build ropes, and finally apply
 * wind and release the boat. onNotification tells listeners when a scene will load, has loaded,
 * will unload or will be saved. Save rebuilds JSON from the objects under the root, the ropes and
 * the weather, and writes it to the log.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using CnControls;

public class SceneHandle
{
	private JSONNode 	_data;

	public string Guid {
		get {
			return (string)_data["Guid"];
		}
	}

	public string Name {
		get {
			return Localization.FromListWithFallback (_data ["Name"].AsObject);
		}
	}

	public string Description {
		get {
			return Localization.FromListWithFallback (_data ["Description"].AsObject);
		}
	}

	public bool HasPos2()
	{
		return _data["HasPos2"].AsInt > 0;
	}

	public bool IsActive()
	{
		return _data ["Active"].AsInt > 0;
	}

	public delegate void SceneHandleResponse (List<SceneHandle> sceneHandles);

	/// <summary>
	/// doneFn runs only when the request succeeds; on error it is never called.
	/// </summary>
	public static void GetListAsync(SceneHandleResponse doneFn)
	{
		NetRequest.AddUserDetailsToNextRequest ();
		NetRequest.APICallJson ("scene/many", string.Empty, null, 
								(JSONNode N, string error)=>{
									if (error == null) {
										List<SceneHandle>	L = new List<SceneHandle> ();
										foreach (JSONNode n in N.AsArray) {
											SceneHandle 	H = new SceneHandle ();
											H._data = n;
											L.Add (H);
										}
										doneFn (L);
									}
								},
								NetRequest.CachePolicy.RemoteFirst	);
	}

	public void Activate(bool startAtPos2=false)
	{
		SOLVIRAScene scene 	= new SOLVIRAScene ();
		scene.StartAtPos2 	= startAtPos2;
		scene.LoadFromConfigOrServer(Guid, startAtPos2);
	}
}

public class SOLVIRAScene
{
	public enum Message {
		WillUnload,
		WillLoad,
		HasLoaded,
		WillSave
	}
	public delegate void SceneNotification(Message msg, SOLVIRAScene scene, JSONNode N);
	public static event SceneNotification onNotification;

	const string			SceneObjectName 	= "GameScene";
	GameObject          	root;
	string					LocationName;
	string					_pathname;
	public bool				StartAtPos2;
	public string			guid;
	private JSONNode 		_data;
	/// <summary>
	/// Set by the constructor that takes a root and by Activate, so the scene created or activated
	/// last becomes current. GetHelp and GetCurrent read it.
	/// </summary>
	private static SOLVIRAScene CurrentInstance 	= null;
	private bool 			_startAtPos2;
	/// <summary>
	/// Static, so a load started by any instance is seen by an older __load still waiting, which
	/// then skips its late wind and unfreeze steps.
	/// </summary>
	private static bool		__loading;
	JSONClass               _scenename;
	JSONClass               _description;

	public static SOLVIRAScene GetCurrent()
	{
		if (CurrentInstance == null) {
			CurrentInstance = SOLVIRAScene.MakeFromGameObject (SceneObjectName);
		}
		return CurrentInstance;
	}

	public static Transform GetSceneOrigin()
	{
		return GameObject.Find (SceneObjectName).transform;
	}

	public static SOLVIRAScene MakeFromGameObject(string name)
	{
		return new SOLVIRAScene (GameObject.Find (name));
	}

	public SOLVIRAScene()
	{
	}

	/// <summary>
	/// Guid "0" marks a scene that was never saved; Save replaces it with a generated one. The name
	/// is stored under the current language only.
	/// </summary>
	public SOLVIRAScene(GameObject aRootObject)
	{
		root 			= aRootObject;
		guid 			= "0";
		CurrentInstance 	= this;
		_scenename      = new JSONClass ();
		_description	= new JSONClass ();
		scenename 		= "unnamed";
	}

	public string pathname()
	{
		return _pathname;
	}

	/// <summary>
	/// Both properties keep one string per language: the setter writes the current language's
	/// entry, and the getter picks one through the localization fallback. The parameterless
	/// constructor leaves the backing objects null until load() fills them.
	/// </summary>
	public string scenename
	{
		get { return Localization.FromListWithFallback (_scenename); } 
		set { _scenename [Localization.currLanguage] = (JSONNode)value;}
	}

	public string description
	{
		get { return Localization.FromListWithFallback (_description); } 
		set { _description [Localization.currLanguage] = (JSONNode)value;}
	}

	/// <summary>
	/// Only logs an error when no data is loaded. Otherwise it makes this the current scene, finds
	/// the root by name (the parameterless constructor never sets it), and defers the work to a
	/// coroutine. The start position read in __load comes from this argument, not from the
	/// StartAtPos2 field.
	/// </summary>
	public void Activate(bool startAtPos2=false)
	{
		_startAtPos2 = startAtPos2;
		if (_data != null) {
			SOLVIRAScene.CurrentInstance 		= this;
			root = GameObject.Find (SceneObjectName);
			AppControl.Instance ().RunCoroutine (__activate);
		} else {
			Debug.LogError ("no data to load");
		}
	}
	IEnumerator __activate()
	{
		yield return new WaitForEndOfFrame();
		if (onNotification != null) {
			onNotification (Message.WillLoad, this, _data);
		}
		GameObject      playerObj 	= WorldTool.FindGameObject ("Player");
		_load ();
	}

	public void LoadFromServer(string guid, bool startAtPos2=false)
	{
		NetRequest.APICallJson ("scene/one", guid, null, (JSONNode N, string error)=>{
			if (error == null) {
				_data = N;
				_pathname = guid;
				load ();
				Activate (startAtPos2);
			} else {
				UIMessage.DisplayCentered ("scene.load.error", 0f, guid, error);
			}
		}, NetRequest.CachePolicy.RemoteFirst);
	}

	/// <summary>
	/// name serves both as the config file name under Scene/ and as the server guid. A local file
	/// is used first, and the server is asked only when the file yields no JSON.
	/// </summary>
	public void LoadFromConfigOrServer(string name, bool startAtPos2=false)
	{
		_pathname 	= name;
		_data 		=  JSON.Parse(Config.Load ("Scene/"+name, true));
		if (_data != null) {
			load ();
			Activate (startAtPos2);
		} else {
			LoadFromServer (name, startAtPos2);
		}
	}


	/// <summary>
	/// Must run before Activate so that guid and scenename are filled when __load uses them.
	/// </summary>
	void load()
	{
		guid 	= (string)_data ["Guid"];
		_scenename   = _data["Name"].AsObject;
		_description = _data["Description"].AsObject;
	}

	/// <summary>
	/// Appends each harbour object to the scene list unless an entry with the same Prefab+Guid key
	/// is already there, so scene entries win. Example: the scene holds Buoy/abc, so harbour
	/// Buoy/abc is skipped. A harbour entry with an empty Guid is always appended, because entries
	/// without a Guid are never compared.
	/// </summary>
	void _MergeObjects(JSONNode dest, JSONNode src)
	{
		foreach (JSONNode nsrc in src.AsArray) {
			bool 	add = true;
			foreach (JSONNode ndest in dest.AsArray) {
				if (nsrc ["Guid"] != null && (string)nsrc ["Guid"] != string.Empty) {
					string	xdest 	= (string)ndest ["Prefab"] + (string)ndest ["Guid"];
					string	xsrc 	= (string)nsrc ["Prefab"]  + (string)nsrc ["Guid"];
					if (xdest == xsrc) {
						Debug.Log ("BUILD override "+xdest);
						add = false;
						continue;
					}
				} 
			}
			if (add) {
				// In SimpleJSON, index -1 appends to the array.
				dest.AsArray [-1] = nsrc;			
			}
		}
	}

	void _load()
	{
		AppControl.Instance ().RunCoroutine (__load);
	}

	IEnumerator __load()
	{
		__loading 	= true;
		WeatherControl.Instance.Quiet ();
		Preferences.SetString ("CurrentScene", _pathname);
		GameScene.instance.Wipe ();

		if (_data ["Harbour"] != null) {
			// get harbour data and merge with scene def
			JSONNode 	_harbour = null;
			bool 		_netdone = false;
			// The callback may arrive later. The loop below polls every 0.1 s of real time until
			// _netdone is set, which happens on success or error. On error _harbour stays null and
			// the scene loads without harbour data.
			NetRequest.APICallJson ("harbour/one", (string)_data ["Harbour"], null, (JSONNode N, string error)=>{
				if (error == null) {
					_harbour = N;
				} else {
					UIMessage.DisplayCentered ("scene.load.error", 0f, (string)_data ["Harbour"], error);
				}
				_netdone = true;
			}, NetRequest.CachePolicy.RemoteFirst);
			while (!_netdone) {
				yield return new WaitForSecondsRealtime (0.1f);
			}
			if (_harbour != null) {
				_MergeObjects (_data ["Objects"], _harbour ["Objects"]);
				// overwrite the location
				_data ["Location"]      = _harbour ["Location"];
			}
		}
	
		// Destroy takes effect at the end of the frame, and the one-second wait after it passes
		// before new objects are parented to the root.
		_clean();
		yield return new WaitForSecondsRealtime(1f);

		if (_data["Location"]!=null) {
			// The scene's yaw is the location's rotation plus the scene's Rotation offset: a
			// location at 90 with Rotation 15 turns the root to 105 degrees about Y. An unknown
			// location name leaves the root where it was.
			GameLocation 	P 			 = GameLocations.GetLocationByName (_data ["Location"]["Name"]);
			if (P != null) {
				Vector3 xyz              = new Vector3 (0f,
				                                        P.rotation + _data ["Location"]["Rotation"].AsFloat,
				                                        0f);
				root.transform.position   = P.position;
				root.transform.eulerAngles= xyz;
				LocationName			 = P.name;
			}
		}

		// A failing object is logged and skipped, so the rest of the scene still builds.
		foreach(JSONNode n in _data["Objects"].AsArray) {
			try {
				_buildObject (n);
			} catch (System.Exception ex) {
				Debug.Log ("Cannot build id " + (string)n ["Id"] + ": " + (string)n ["Prefab"]);
				Debug.LogError (ex);
			}
		}
		yield return new WaitForSecondsRealtime(0.1f);

		GameObject      playerObj = WorldTool.FindGameObject ("Player");
		playerObj.transform.SetParent (root.transform);	// move in-scene so it gets the position right
		// A missing Player or Player-Pos2 entry leaves the player where it is.
		_buildByName (playerObj, _startAtPos2 ? _data ["Player-Pos2"] : _data["Player"]);
		GameObject      droneObj = WorldTool.FindGameObject ("Drone");
		// Drone offset in world units: 0.5*50 = 25 up, 1*50 = 50 to the player's right and 0.5*50
		// = 25 forward.
		droneObj.transform.position = playerObj.transform.position + (Vector3.up * 0.5f + playerObj.transform.right + playerObj.transform.forward * 0.5f) * 50f;

		// Unparenting keeps the world pose, so the player stays where the scene put it but no
		// longer follows the root.
		playerObj.transform.SetParent (null);	
		Player.GetBoatFloat()
				 .rbody.isKinematic = true;		// Stop / FROZE the boat
		
		if (onNotification != null) {
			onNotification (Message.HasLoaded, this, _data);
		}

		// now ropes
		yield return new WaitForSecondsRealtime(0.1f);
		bool			userBoatHasRopes = false;
		// Any rope with Fixup > 0, which makes it scene-owned, keeps the boat frozen for 4 more
		// seconds below.
		foreach(JSONNode n in _data["Ropes"].AsArray) {
			try {
				_buildRope (n);
				if (n ["Fixup"].AsInt > 0) {
					userBoatHasRopes = true;
				}
			} catch (System.Exception ex) {
				Debug.Log ("Cannot build id " + (string)n ["A"] + "-" + (string)n ["B"]);
				Debug.LogError (ex);
			}
		}

		if (_data ["Local"] != null) {
			Localization.AddData(_data ["Local"]);
		}
		Signal.ClearBlocked ();

		UIMessage.DisplayTop ("msg.scene.start",3f, scenename);
		HelpController.RunChapter (GetHelp ("Default"), false);
		AppAnalytics.Report ("scene.loaded", new Dictionary<string, object> { { "guid",GetCurrent().guid } });
		__loading = false;

		// wait for the GameBtns to run their (delayed) Start..e.g. for motor setup, before adjusting for weather #1490
		yield return new WaitForSeconds (1.0f);

		if (!__loading) {
			// this happens when we loaded a new scene while waiting for SOLVIRAMotor etc to restore and start engine
			WeatherControl w = WeatherControl.Instance;
			w.Speed 		= _data ["Wind"]["Speed"].AsFloat;
			w.Gust 			= _data ["Wind"]["Gust"].AsFloat;
			w.Direction		= _data ["Wind"]["Direction"].AsFloat;
			w.Drift			= _data ["Wind"]["Drift"].AsFloat;
		}

		// The boat stays frozen about 1.1 s after HasLoaded, or about 5.1 s when scene-owned ropes
		// exist.
		if (userBoatHasRopes) {
			yield return new WaitForSeconds (4f);
		}
		if (!__loading) Player.GetBoatFloat().rbody.isKinematic = false;
	}

	/// <summary>
	/// Returns null both when the scene has no Help block and when the chapter is missing; only the
	/// second case logs a warning.
	/// </summary>
	public static JSONNode GetHelp(string chapter)
	{
		if (CurrentInstance._data ["Help"] == null) {
			// no help attached to scene
			return null;
		}
		JSONNode	n = CurrentInstance._data ["Help"] [chapter];
		if (n == null) {
			Debug.LogWarning ("No help chapter found for: " +chapter);
		}
		return n;
	}

	void _buildByName(GameObject obj, JSONNode N)
	{
		if (N == null) {
			return; // ok
		}
		obj.transform.localPosition         = N ["Position"].AsVector;
		obj.transform.localEulerAngles      = N ["Rotation"].AsVector;
	}

	/// <summary>
	/// An object without a Guid gets a generated one written back into its node, for its name and
	/// mount-point ids. The Prefab-Guid name is what _getN splits apart again.
	/// </summary>
	void _buildObject(JSONNode N)
	{
		if (N ["Guid"] == null) {
			N ["Guid"] = Numbers.MakeGUID (".");
		}

		string		objectName 	= (string)N ["Prefab"] + "-" +(string)N ["Guid"];
		GameObject 	o = GameObject.Instantiate (Resources.Load<GameObject> ((string)N ["Prefab"]));
		o.SetActive (true);
		o.transform.parent      			= root.transform;
		// Shifts the stored position by a random vertical offset of up to 0.02 units either way.
		o.transform.localPosition 			= N ["Position"].AsVector + Vector3.up * Random.Range(-0.02f,0.02f);
		o.transform.localEulerAngles		= N ["Rotation"].AsVector;
		o.name 								= objectName;
		int idx = 0;
		_setupObject (o, N, ref idx);
		if (SceneEditor.IsActive) {
			o.AddComponent<InWorldDrag>();
		}
	}

	/// <summary>
	/// Both ends are found by name, so they must match object names such as the Prefab-Guid or
	/// mount-point names set while building. Fixup &gt; 0 gives the rope to the scene and otherwise
	/// to the player, matching _getN. Length is passed on unchanged, while _getN stores it
	/// converted by Length_WorldToReal.
	/// </summary>
	void _buildRope(JSONNode N)
	{
		GameObject 	gobB 	= WorldTool.FindGameObject ((string) N ["B"]);
		GameObject 	gobA 	= WorldTool.FindGameObject ((string) N ["A"]);
		Rope.Create (gobA, gobB, N ["Fixup"].AsInt>0 ? Rope.Owner.Scene : Rope.Owner.Player, null, N["Length"].AsFloat, true );
	}

	/// <summary>
	/// Walks the object tree depth first and numbers objects in visit order through the shared idx.
	/// A mount point on the top object gets the plain Guid, and one on a descendant gets Guid.n.
	/// Example for Guid abc: the root is abc, its first child abc.1, that child's child abc.2, and
	/// the root's second child abc.3. After its children, each level passes the whole node N to its
	/// IJSONSerializer components.
	/// </summary>
	void _setupObject(GameObject obj, JSONNode N, ref int idx)
	{
		IisMountpoint	mp = obj.GetComponent <IisMountpoint>();
		if (mp != null && mp.UseMountPoint ()) {
			MountPoint 		P 	= new MountPoint ();
			if (idx > 0) {
				P.Id = (string)N ["Guid"] + "." + idx;
			} else {
				P.Id = (string)N ["Guid"];
			}
			obj.name = (string)N ["Prefab"] + "-" + P.Id;
			P.GameObject    = obj;
			P.ModelName     = obj.name;
			GameScene.instance.RegisterMountPoint (P);
		}
		foreach (Transform trans in obj.transform) {
			idx++;
			_setupObject (trans.gameObject, N, ref idx);
		}

		// look for json serializer components
		foreach (IJSONSerializer n in obj.GetComponents<IJSONSerializer>()) {
			n.OnReceiveJson (N);
		}
	}


	void _clean()
	{
		if (onNotification != null) {
			onNotification(Message.WillUnload, this, null);
		}

		foreach(Transform n in root.transform) {
			GameObject.Destroy (n.gameObject);
		}
	}

	/// <summary>
	/// A scene with guid "0" first gets a generated guid, which stays on the instance, and the JSON
	/// is then only written to the log.
	/// </summary>
	public void Save()
	{
		if (root != null) {
			if (guid == "0") {
				guid = Numbers.MakeGUID ("-");
			}
			Debug.Log (_getN ().ToJSON (0));
		} else {
			Debug.Log ("cannot save scene");
		}

	}

	JSONClass    _getN()
	{
		JSONClass 	jsP 	= new JSONClass ();
		JSONArray 	jsA 	= new JSONArray ();

		jsP	["Name"]        = _scenename;
		jsP	["Sort"].AsInt	= 9999;
		jsP	["Description"] = _description;
		jsP	["Location"]["Name"] 		= LocationName;
		jsP	["Location"]["Rotation"].AsFloat = root.transform.eulerAngles.y;
		jsP ["Guid"]        = guid;
		jsP ["Player"]      = _getNForName("Player", root.transform);
		jsP ["Objects"]     = jsA;

		foreach(Transform n in root.transform) {
			JSONClass	jsO = new JSONClass();
			jsA [-1] 		= jsO;
			// Only direct children of the root are read. A name like Buoy-abc splits into Prefab
			// Buoy and Guid abc. Anything after a second dash is dropped, and a name without a
			// dash gets an empty Guid.
			string[] 	sbits= n.gameObject.name.Split ("-" [0]);
			jsO ["Prefab"]  = sbits [0];
			jsO ["Guid"]    = sbits.Length > 1 ? sbits [1] : string.Empty;
			jsO ["Position"].AsVector	= n.localPosition;
			jsO ["Rotation"].AsVector	= n.localEulerAngles;
			// look for json serializer components
			foreach (IJSONSerializer nS in n.gameObject.GetComponents<IJSONSerializer>()) {
				nS.OnRequestJson (jsO);
			}
		}

		// now save any ropes that the user has at this point
		JSONArray	jsR = new JSONArray();
		jsP ["Ropes"]	= jsR;
		foreach (Rope n in Rope.spawnedRopes) {
			JSONClass xr 		= new JSONClass ();
			jsR[-1] 			= xr;
			xr ["A"]			= n.gobA.name;
			xr ["B"]			= n.gobB.name;
			xr ["Length"].AsFloat =  WorldTool.Length_WorldToReal(n.Length);
			// The player's ropes are saved as Fixup 0, any other owner's as 1.
			xr ["Fixup"].AsInt	= n.owner == Rope.Owner.Player ? 0 : 1;
		}

		// and the weather
		WeatherControl	wc	= WeatherControl.Instance;
		JSONClass	jsT     = new JSONClass ();
		jsP ["Wind"]    	= jsT;
		jsT ["Speed"].AsFloat	= wc.Speed;
		jsT ["Gust"].AsFloat	= wc.Gust;
		jsT ["Direction"].AsFloat 	= wc.Direction;
		jsT ["Drift"].AsFloat 	= wc.Drift;



		// late hook to achieve that some info is saved into the scene
		if (onNotification != null) {
			// WillSave comes last with the finished JSON, so listeners can add or change keys
			// before it is returned.
			onNotification(Message.WillSave, this, jsP);
		}

		return jsP;
	}

	/// <summary>
	/// Reparents the object for a moment to read its pose relative to relativeTo, then restores the
	/// old parent. SetParent keeps the world pose, so the object does not move.
	/// </summary>
	JSONClass	_getNForName(string gameobjectName, Transform relativeTo)
	{
		JSONClass	jsR 	= new JSONClass();
		Transform	trans	= WorldTool.FindGameObject(gameobjectName).transform;
		Transform	oldPar	= trans.parent;
		trans.SetParent(relativeTo);
		jsR ["Position"].AsVector	= trans.localPosition;
		jsR ["Rotation"].AsVector	= trans.localEulerAngles;
		trans.SetParent(oldPar);
		return jsR;
	}

}
