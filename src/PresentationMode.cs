/*
 * Keeps the current view mode, announces changes through a static event, and stores the choice in
 * preferences. One second after Start it restores the saved mode: "vr" gives VR and any other
 * value gives Static.
 */
using UnityEngine;

public class PresentationMode : MonoBehaviour {
    public enum ViewMode { None, Static, VR };
    public static event Notification onNotification;
    public delegate void Notification(ViewMode message);
    

    public static PresentationMode Instance;
    ViewMode _mode = ViewMode.None;

    public void SetMode(ViewMode mode, bool silent = false)
    {
        if (mode != _mode)
        {
            // The first change away from None shows no message, so restoring the saved mode at
            // startup puts nothing on screen.
            if (_mode!=ViewMode.None)
            {
                if (!silent)
                {
                    UIMessage.DisplayCentered("system.msg.presentationmode." + mode.ToString().ToLower(), 5);
                }
            }
            _mode = mode;
            Debug.Log("Presentation Mode: " + _mode);
            if (onNotification != null)
            {
                onNotification(_mode);
            }
            // save player prefs
            if (!silent)
            {
                // Only two values are stored; any mode other than VR, None included, is saved as
                // "static".
                Preferences.SetString("presentation.mode", mode == ViewMode.VR ? "vr" : "static");
            }
        } 
    }
    public ViewMode GetMode()
    {
        return _mode;
    }
    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        Invoke("LateStart", 1);
    }

    void LateStart()
    {
        SetMode(Preferences.GetString("presentation.mode", "static") == "vr" ? ViewMode.VR : ViewMode.Static);
    }
}
