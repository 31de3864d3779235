/*
 * Acts as the scene-wide controller. Awake stores the single instance that the static helpers
 * dereference, restores preferences, applies quality and reports startup analytics. Start then
 * defers scene loading through LateStart. The SimulationRunning setter drives both the
 * onNotification event and Time.timeScale, so pausing and resuming go through it. Scene messages
 * move GameState from None to Running, and ShowResult moves it to Ended once until the next load,
 * playing the end sequence as a coroutine. Boot and TerminatedCleanly preference flags, written
 * around startup and shutdown, let the next launch detect an interrupted run.
 */
using UnityEngine;
using SimpleJSON;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class AppControl : MonoBehaviour {
    
    /// <summary>
    /// Set in Awake; Instance() returns null before that, so the static helpers must not run
    /// earlier.
    /// </summary>
    private static AppControl _instance;

    [Tooltip("Editor Only")]
    public int FrameRateLimit = 0;

    public string LoadScene = "Test";
    public UIPanel_Result PanelResult;

    public OverallPanel OverallPanel;

    public RenderTexture NauticalChartTexture;

    public bool StopOnDemolition = true;
    private bool _simulationRunning = true;


    public enum State {
        None,
        Running,
        Ended
    }

    public enum AppMessage {
        HasLoaded,
        SimulationResumed,
        SimulationPaused,
        GameWillStart,
        GameEnded
    }

    public delegate void AppNotification (AppMessage message);
    public static event AppNotification onNotification;

    public GameObject StandardPanels;
    public GameObject VRPanels;
    public GameObject VersionCheck;

    /// <summary>
    /// Static, so it keeps its value across scene loads; the version check is shown only on the
    /// first HasLoaded.
    /// </summary>
    static bool appHasStarted = true;
    
    public State GameState = State.None;

    public static bool VREnabled = false;

    public bool SimulationRunning {
        get {
            return _simulationRunning;
        }
        set {
            // Only a real change notifies listeners and reschedules the timeScale update, so
            // repeated pause calls send one message.
            if (_simulationRunning != value) {
                _simulationRunning = value;
                _broadcastState();
            }
        }
    }

    private void _broadcastState () {

        // Invoke waits in scaled time, so a positive delay would never elapse while timeScale is
        // 0. Resuming from a pause therefore uses no delay, while pausing lets 0.1 seconds more
        // run after listeners receive SimulationPaused.
        Invoke("_simtim",Time.timeScale >0 ? 0.1f : 0);

        if (onNotification != null) {
            onNotification(_simulationRunning ? AppMessage.SimulationResumed : AppMessage.SimulationPaused);
        }
    }

    private void _simtim () {
        if(_simulationRunning) {
            Time.timeScale = 1;
        } else {
            Time.timeScale = 0;
        }
    }

    
    public static AppControl Instance() {
        return _instance;
    }

    public static void PauseSimulation() {
        Instance().SimulationRunning = false;
       
    }

    public static void ResumeSimulation() {
        Instance().SimulationRunning = true;
        
    }

    
    public static void MaximumDemolition() {
        
        if (Instance().StopOnDemolition) {
            ShowResult();
        }

    }

    public static void ShowResult() {

        // Repeated calls return here, so the end sequence runs once until a WillLoad message
        // resets GameState to None.
        if (Instance().GameState == State.Ended) return;
        Instance().GameState = State.Ended;

        Instance().StartCoroutine(Instance().EndGame());
        
    }

    private IEnumerator EndGame () {
        WeatherControl.Instance.Quiet();
        // The message depends on remaining player health: above zero picks the success key, and
        // zero or below picks the failure key.
        UIMessage.DisplayTop(Player.Health().GetValue() > 0 ? "msg.game.end.ok" : "msg.game.end.failed",5);
        
        yield return new WaitForSeconds(1);

        if(onNotification != null) onNotification(AppMessage.GameEnded);
        
        yield return DroneControl.FlyBigCircleYield(1,2,1,2,8,8.0f,0.5f);
        
        PanelResult.Show();
    }

    public delegate IEnumerator CoroutineMethod();
    /// <summary>
    /// Lets callers start an IEnumerator on this MonoBehaviour; the wrapper calls fn immediately
    /// and hands its enumerator to StartCoroutine.
    /// </summary>
    public void RunCoroutine( CoroutineMethod fn) {
        StartCoroutine(_coroutine(fn));
    }

    private IEnumerator _coroutine(CoroutineMethod fn) {
        return fn();
    }

   
    #region platform helpers

    public static string PersistentDataPath (string dir=null) {

        // Example: dir "cache" yields the persistent path plus "/cache/", and null yields the path
        // plus a trailing slash; the folder is created if absent.
        string folder = Application.persistentDataPath + "/" + (dir != null ? dir + "/" : string.Empty);
        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
        return folder;
    
    }

    public static void ClearCache() {

        string folder = PersistentDataPath("cache");

        foreach( string file in Directory.GetFiles(folder)) {
            File.Delete(file);
        }

        UIMessage.DisplayCentered("msg.cache.deleted",2);
        
    }


    #endregion

    private void Awake () {

        Application.SetStackTraceLogType(LogType.Error , StackTraceLogType.None);
        
        Debug.Log("BOOT");
        Debug.Log("persistent data path = " + PersistentDataPath());

        SOLVIRAScene.onNotification += Scene_OnNotification;

        if(UnityEngine.XR.XRSettings.enabled) {
            VREnabled = true;
        }

        VREnabled = false;

        _instance = this;
        
        Preferences.Load();
        
        // Boot is still true only when the previous launch stopped between the two saves below,
        // while quality was being applied. The next run then drops one level (3 becomes 2, 0 stays
        // 0), hides terrain and reports a crash.
        if (Preferences.GetBool("Boot",false) ) {       
            int quality = Preferences.GetInt("Quality",3);
            if (quality > 0) quality--;
            Preferences.SetInt("Quality",quality);
            Preferences.SetBool("TerrainShow" , false);
            AppAnalytics.Report("app.crashed");
        }

        if (Preferences.GetBool("TerminatedCleanly",false)) {
        }

        Preferences.SetBool("TerminatedCleanly",false);

        // Saved before SetQualityLevel, so a crash during it leaves Boot true for the next launch.
        Preferences.SetBool("Boot", true);
        Preferences.Save();

        int q = Preferences.GetInt("Quality",QualitySettings.GetQualityLevel());
        
        QualitySettings.SetQualityLevel(q);

        Preferences.SetBool("Boot",false);
        Preferences.Save();

        Localization.currLanguage = Application.systemLanguage.ToString();
        Debug.Log("Language = " + Localization.currLanguage);


        Dictionary<string,object> D = new Dictionary<string, object>();
        D.Add("language" , Localization.currLanguage);
        D.Add("quality",QualitySettings.names[QualitySettings.GetQualityLevel()] );        
        AppAnalytics.Report("start",D);
          
        WorldTool.FindGameObjectIncludingInactive("UIMessages").SetActive(true);
        WorldTool.FindGameObjectIncludingInactive("RopeControl").SetActive(true);
        WorldTool.FindGameObjectIncludingInactive("CloseUpImage").SetActive(true);    
            
            
        WorldTool.FindGameObjectIncludingInactive("Superuser").SetActive(false);
        
    }

    private void Scene_OnNotification (SOLVIRAScene.Message msg,SOLVIRAScene scene,JSONNode N) {

        switch (msg) {
        // Setting GameState to None here also re-enables ShowResult for the coming run.
        case SOLVIRAScene.Message.WillLoad:

            if(onNotification != null) onNotification(AppMessage.GameWillStart);
            GameState = State.None;
            OverallPanel.Show();

            break;
        case SOLVIRAScene.Message.HasLoaded:

            GameState = State.Running;
            OverallPanel.Hide();

            if (appHasStarted) {
                appHasStarted = false;
                VersionCheck.SetActive(true);
            }

            break;      

        }
        

    }

    private void OnDestroy () {

        SOLVIRAScene.onNotification -= Scene_OnNotification;
        
    }


    private void _cleanStop () {


        Preferences.SetBool("TerminatedCleanly",true);
        Preferences.Save();

    }

    private void OnApplicationPause(bool pause) {
        if(pause) {
            _cleanStop();
        }
    }

    private void OnApplicationQuit () {
      
        _cleanStop();
      
    }

    private void Start () {

        if (VREnabled) {    
            StandardPanels.SetActive(false);
        } else {
            StandardPanels.SetActive(true);
        }
       
        StartCoroutine("LateStart");
    }

    IEnumerator LateStart () {

        yield return new WaitForSeconds(0.5f);

        // Terrain setup failures are only logged, so the scene loading below still runs.
        try {

            TerrainManager.SetActive(Preferences.GetBool("TerrainShow",true));
            TerrainManager.ShowTrees(Preferences.GetBool("TerrainTreeShow",true));

        } catch (Exception e) {
            Debug.Log(e);
        }

        Settings.Load();

        SOLVIRAScene S = SOLVIRAScene.GetCurrent();

        // A scene saved under CurrentScene takes precedence over the inspector default in
        // LoadScene.
        LoadScene = Preferences.GetString("CurrentScene",LoadScene);
      
        S.LoadFromConfigOrServer(LoadScene,false);
       
        NetRequest.test();

        if (onNotification != null) {
            onNotification(AppMessage.HasLoaded);

            // Also pushes the current running flag into Time.timeScale through _simtim.
            _broadcastState();
           
           
        }
 
    }


    
    /// <summary>
    /// Debounce: each call cancels the pending change, so of several calls within 2 seconds only
    /// the last value is applied. This requires Awake to have set _instance.
    /// </summary>
    public static void SetQuality (int v) {

        if (_setQualityCoroutine != null) _instance.StopCoroutine(_setQualityCoroutine);
        _setQualityCoroutine = _instance.StartCoroutine(_instance.__setquality(v));
    
    }

    private IEnumerator __setquality (int v) {

        // The realtime wait lets the change happen even while the simulation is paused at
        // timeScale 0.
        yield return new WaitForSecondsRealtime(2);

        if(QualitySettings.GetQualityLevel() != v) {

            // Switching to or away from level 0 shows a restart hint.
            if ( v == 0 || QualitySettings.GetQualityLevel() == 0) {
                UIMessage.DisplayTop("msg.quality.restart",4);
            }

            QualitySettings.SetQualityLevel(v);
            Preferences.SetInt("Quality",QualitySettings.GetQualityLevel());

            Signal.Fire("quality-changed");
           
        }

    }   

    private static Coroutine _setQualityCoroutine;
}
