/*
 * Keeps a static registry of every panel that has been enabled and makes showing one panel hide
 * the others. OnEnable registers the panel, runs SetupContent once per instance and hides other
 * panels. It then calls HasBeenActivated, tells MyButton and fires a 'panel-show' signal with the
 * panel as payload. OnDisable saves preferences, calls WillResign and tells MyButton. Panels
 * marked shouldKeepActive survive DeactivateOthers, and sticky ones survive DeactivateAll.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class UIPanel : MonoBehaviour, ISignalPayload {
    private Vector3 initialScale;
    private static float _block = 0f;
    public GameObject MyButton;
    [Tooltip("Will be visible, when no other not sticky panel is visible.")]
    public bool IsSticky = false;
    private static List<UIPanel> Panels = null;        // all panels.
    
    private bool _init = false;

    public bool shouldKeepActive = false;
    
    protected abstract void SetupContent();
    protected abstract void HasBeenActivated();
    protected abstract void WillResign();
    
    /// <summary>
    /// Hides every active non-sticky panel and returns the last such one in registry order, or null
    /// if none was open.
    /// </summary>
    public static UIPanel DeactivateAll() {
        UIPanel panelThatWasActive = null;
        for (int i=0; i<Panels.Count; i++) {
            UIPanel panel = Panels[i];
            if (panel.isActiveAndEnabled && !panel.IsSticky) {
                 panelThatWasActive = panel;
                 panel.gameObject.SetActive(false);
            }
        }
        return panelThatWasActive;
    }
    
    // deactivates all others
    private static void DeactivateOthers(UIPanel aPanel) {
        // Example: panel A enabled at 10.00 s hides the others and blocks until 10.10 s; panel B
        // enabled at 10.05 s then leaves A open.
        if (_block > 0f && Time.realtimeSinceStartup < _block) return;		// block 100ms
        _block = Time.realtimeSinceStartup + 0.1f;
        for (int i=0; i<Panels.Count; i++) {
            UIPanel panel = Panels[i];
            if (panel != aPanel && !panel.shouldKeepActive && panel.isActiveAndEnabled) {
                panel.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Shows sticky panels and hides all others, whatever their shouldKeepActive.
    /// </summary>
    public static void ShowStickies() {
        for (int i=0; i<Panels.Count; i++) {
            UIPanel panel = Panels[i];
            if (panel.IsSticky) panel.gameObject.SetActive(true);
            else panel.gameObject.SetActive(false);
        }
    }
    
    private static void Register(UIPanel aPanel) {
        for (int i=0; i<Panels.Count; i++) {
            UIPanel panel = Panels[i];
            if (panel == aPanel) return;
        }
        Panels.Add(aPanel);
    }
    
    public void Show() {
        if (!isActiveAndEnabled) gameObject.SetActive(true);
    }
    
    public string GetName() {
        return gameObject.name;
    }

    void Awake() {
        initialScale = gameObject.transform.localScale;
    }
   
    void Start() {
        BoatFloat.onNotification += GotBoatMessage;
    }

    void OnDestroy() {
        BoatFloat.onNotification -= GotBoatMessage;
    }

    protected virtual void GotBoatMessage(BoatMessage msg, BoatFloat obj) {
        switch (msg) {
        case BoatMessage.Forward:
            break;
        case BoatMessage.Backward:
            break;
        case BoatMessage.DestroyFenders:
            break;
        }
    }

    /// <summary>
    /// Exempts this panel from DeactivateOthers and shows it if hidden.
    /// </summary>
    public void KeepActive(bool b) {
        shouldKeepActive = b;
        if (!isActiveAndEnabled) gameObject.SetActive(true);
    }

    void OnEnable() {
        if (Panels == null) Panels = new List<UIPanel>();
        // Panels destroyed since (a scene change) are dropped, as their state can no longer be read.
        Panels.RemoveAll(p => p == null);
        Register(this);
        OnEnabledAnimation();
        // SetupContent runs only on the first enable; later enables go straight to
        // HasBeenActivated.
        if (!_init) {
            SetupContent();
            _init = true;
        }
        DeactivateOthers(this);
        HasBeenActivated();

        // Exceptions from the button's handler are swallowed, so the panel-show signal below still
        // fires.
        try {
            if (MyButton != null) {
                MyButton.SendMessage("HasBeenActivated");
            }
        } catch (System.Exception) {
        }
        Signal.Fire("panel-show", this);
    }

    protected virtual void OnEnabledAnimation() {
    }

    void OnDisable() {
        Preferences.Save();
        WillResign();
        try {
            if (MyButton != null && MyButton.activeInHierarchy) {
                MyButton.SendMessage("HasBeenDeactivated");
            }
        } catch (System.Exception) {
        }
    }
}
