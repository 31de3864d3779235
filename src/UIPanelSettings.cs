/*
 * Hosts the settings screen and its about, boat and common sub-panels. UIPanel_Settings shows the
 * sub-panel held in the static ActiveSubPanel. While it is enabled, it disables touch control,
 * blurs the camera and hides the open button, and it restores all three when disabled. Each
 * sub-panel records itself as ActiveSubPanel when activated, pauses the simulation and resumes it
 * on resign; the boat and common panels also pause UI messages. SetupContent in each sub-panel
 * binds its controls to the settings they change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Audio;

public class UIPanel_Settings : MonoBehaviour
{
	public GameObject FirstPanel;
	public GameObject OpenButton;
	public Button CloseButton;

	static UIPanel_Settings Instance;
	public static GameObject ActiveSubPanel;

	private void Start() 
	{
		Instance = this;
		// Hides the host unless a sub-panel was requested before Start ran.
		if (ActiveSubPanel == null) {
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// If the host has started, it is enabled and the sub-panel is shown 0.2 s later. Otherwise the
	/// sub-panel is recorded and the inactive settings object is enabled, so OnEnable shows it.
	/// </summary>
	public static void Activate(GameObject subPanel)
	{
		if (Instance != null) {
			Instance.gameObject.SetActive(true);
			Instance.StartCoroutine(Instance._activate(subPanel));
		} else {
			ActiveSubPanel = subPanel;
			WorldTool.FindGameObjectIncludingInactive("Panel_Settings").SetActive(true);
		}
	}

	IEnumerator _activate(GameObject subPanel)
	{
		// A realtime wait still runs out when Time.timeScale is zero.
		yield return new WaitForSecondsRealtime(0.2f);
		subPanel.SetActive(true);
	}

	void OnEnable()
	{
		var state = AppControl.Instance().GameState;
		switch (state) {
		// After the game has ended, the screen cannot be closed.
		case AppControl.State.Ended:
			CloseButton.interactable = false;
			break;
		default:
			CloseButton.interactable = true;
			break;
		}

		if (ActiveSubPanel == null) {
			ActiveSubPanel = FirstPanel;
		}
		ActiveSubPanel.SetActive(true);

		OpenButton.SetActive(false);
		
		MultiTouchControl.SetEnabled(false);
		CameraControl.Blur();
	}

	void OnDisable()
	{
		MultiTouchControl.SetEnabled(true);
		UIPanel.ShowStickies ();
		OpenButton.SetActive(true);
		CameraControl.Unblur();

		// The reference is kept, so reopening shows the same sub-panel again.
		if (ActiveSubPanel != null) {
			ActiveSubPanel.SetActive(false);
		}
	}

}

////////////////////////////////////////////////////////////////////////////////

public class UIPanel_SettingsAbout : UIPanel
{
	protected override void SetupContent()
	{
		var helpButton = GameObject.Find("UIButtonHelp").GetComponent<Button>();
		helpButton.onClick.AddListener(() => {
			// Builds the help address from the install id, platform, app version and lowercase
			// language, opens it and reports the event.
			string url = string.Format("http://docs.example/help?installId={0}&platform={1}&version={2}&language={3}", Settings.GetInstallId(), Application.platform, Application.version, Localization.currLanguage.ToLower());
			Application.OpenURL(url);
			AppAnalytics.Report("help.show");
		});

		var feedbackButton = GameObject.Find("UIFeedback").GetComponent<Button>();
		GameObject feedbackForm = WorldTool.FindGameObjectIncludingInactive("UIFeedbackForm");
		// The feedback form starts hidden, and only the feedback button shows it.
		feedbackForm.SetActive(false);
		feedbackButton.onClick.AddListener(() => {
			feedbackForm.SetActive(true);
		});
	}

	protected override void HasBeenActivated()
	{
		UIPanel_Settings.ActiveSubPanel = gameObject;
		AppControl.PauseSimulation();
	}

	protected override void WillResign()
	{
		AppControl.ResumeSimulation();
	}
}

////////////////////////////////////////////////////////////////////////////////

public class UIPanel_SettingsBoat : UIPanel
{
	Slider ui1;
	Slider ui2;
	BProp propwalkForce;
	BProp keelLength;

	public GameObject GobLocked;

	protected override void SetupContent()
	{
		ui1 = GameObject.Find("UIPropWalkSlider").GetComponent<Slider>();
		propwalkForce = BProp.Use("BoatPropWalkIntensity", (BProp data) => {
			// Maps the stored force onto a slider whose neutral point is 0.5: value = force / (2 ×
			// config force) + 0.5. The write-back reverses this. With a config force of 4, a
			// stored 2 gives 0.75, and 0.75 gives (0.25 × 2 × 4) = 2.
			ui1.value = data.asFloat / BoatFloat.GetCurrent().GetBoatConfig().PropWalkForce / 2  + 0.5f;
		});
		ui1.onValueChanged.AddListener((float a) => {
			propwalkForce.asFloat = (ui1.value - 0.5f) *2 * BoatFloat.GetCurrent().GetBoatConfig().PropWalkForce;
		});

		ui2 = GameObject.Find("UIKeelLengthSlider").GetComponent<Slider>();
		keelLength = BProp.Use("BoatKeelLength", (BProp data) => {
			ui2.value = data.asFloat;
		});
		ui2.onValueChanged.AddListener((float a) => {
			keelLength.asFloat = ui2.value;
		});

		Toggle bFenders = GameObject.Find("UIFenders").GetComponent<Toggle>();
		bFenders.isOn = Fender.IsActive;
		bFenders.onValueChanged.AddListener((bool a) => {
			Fender.IsActive = bFenders.isOn;
		});
		// The fender toggle is bound, but its object is hidden.
		bFenders.gameObject.SetActive(false);
	}

	protected override void HasBeenActivated()
	{
		UIPanel_Settings.ActiveSubPanel = gameObject;

		Feature propwalk = FeatureManager.GetFeatureByName("propwalk");
		ui1.interactable = propwalk.IsActiveOrSuper();
		ui2.interactable = propwalk.IsActiveOrSuper();
		GobLocked.SetActive(!propwalk.IsActiveOrSuper());
		// Without the propwalk feature, both sliders are locked and both values are set to 0.2.
		if (!propwalk.IsActiveOrSuper())
		{
			propwalkForce.asFloat = 0.2f;
			keelLength.asFloat = 0.2f;
		}

		UIMessage.Pause(true);
		AppControl.PauseSimulation();
	}

	protected override void WillResign()
	{
		// Settings are saved each time this panel is left.
		Settings.Save();
		UIMessage.Pause(false);
		AppControl.ResumeSimulation();
	}
}

////////////////////////////////////////////////////////////////////////////////

public class UIPanel_SettingsCommon  : UIPanel
{
	public AudioMixer Mixer;
	public float AtmoStandardVolume = -8;

	Toggle b3;

	protected override void SetupContent()
	{
		GameObject gyroSpeedObject = GameObject.Find("UIGyroscopeSpeed");
		if (gyroSpeedObject)
		{
			Slider gyroSpeedSlider = gyroSpeedObject.GetComponent<Slider>();
			// The speed slider is a square-root scale: value = sqrt((speed − 0.2) / 10), and speed
			// = value² × 10 + 0.2. A slider at 0.5 gives 2.7, and a speed of 2.7 reads back as
			// 0.5.
			gyroSpeedSlider.value = Mathf.Pow((CameraControl.GyroSpeed - 0.2f) / 10, 0.5f);
			gyroSpeedSlider.onValueChanged.AddListener((float a) => {
				CameraControl.SetGyroSpeed(Mathf.Pow(gyroSpeedSlider.value, 2) * 10 + 0.2f);
			});

			Toggle gyroToggle = GameObject.Find("UIGyroscope").GetComponent<Toggle>();
			gyroToggle.isOn = CameraControl.GyroActive;
			// A zero scale hides the speed slider while the gyroscope is off.
			gyroSpeedSlider.transform.localScale = gyroToggle.isOn ? new Vector3(2, 2, 1) : Vector3.zero;
			gyroToggle.onValueChanged.AddListener((bool a) => {
				CameraControl.SetGyroActive(gyroToggle.isOn);
				gyroSpeedSlider.transform.localScale = gyroToggle.isOn ? new Vector3(2, 2, 1) : Vector3.zero;
			});
		}

		Toggle reverseRudderToggle = GameObject.Find("UIReverseRuder").GetComponent<Toggle>();
		reverseRudderToggle.isOn = UIWheel.ReverseRuderActive;
		reverseRudderToggle.onValueChanged.AddListener((bool a) => {
			UIWheel.SetReverseRuderActive(reverseRudderToggle.isOn);
		});

		b3 = GameObject.Find("UIUseDemolition").GetComponent<Toggle>();
		b3.isOn = AppControl.Instance().StopOnDemolition;
		b3.onValueChanged.AddListener((bool a) => {
			AppControl.Instance().StopOnDemolition = b3.isOn;
		});

		Toggle staticModeToggle = GameObject.Find("UIStaticMode").GetComponent<Toggle>();
		staticModeToggle.isOn = PresentationMode.Instance.GetMode() == PresentationMode.ViewMode.Static;

		var vrMode = GameObject.Find("UIVRMode").GetComponent<Toggle>();
		// The VR toggle is only set here as the opposite; the mode change is driven by the static
		// toggle's listener.
		vrMode.isOn = !staticModeToggle.isOn;

		staticModeToggle.onValueChanged.AddListener((bool a) => {
			PresentationMode.Instance.SetMode(
				staticModeToggle.isOn ? PresentationMode.ViewMode.Static : PresentationMode.ViewMode.VR, false
			);
		});

		Slider windVolumeSlider = GameObject.Find("UIVolumeWind").GetComponent<Slider>();
		float v;
		Mixer.GetFloat("VolumeAtmo", out v);
		windVolumeSlider.value = v;
		windVolumeSlider.onValueChanged.AddListener((float a) => {
			// Snaps to the standard level within 2 of it: with the default −8, a slider value of
			// −9.5 becomes −8.
			if (Mathf.Abs(windVolumeSlider.value - AtmoStandardVolume) < 2)
			{
				windVolumeSlider.value = AtmoStandardVolume;
			}
			Mixer.SetFloat("VolumeAtmo", windVolumeSlider.value);
			// The mixer change is also kept in preferences.
			Preferences.SetFloat("VolumeAtmo", windVolumeSlider.value);
		});

		Slider engineVolumeSlider = GameObject.Find("UIVolumeEngine").GetComponent<Slider>();
		Mixer.GetFloat("VolumeEngine", out v);
		engineVolumeSlider.value = v;
		engineVolumeSlider.onValueChanged.AddListener((float a) => {
			Mixer.SetFloat("VolumeEngine", engineVolumeSlider.value);
			Preferences.SetFloat("VolumeEngine", engineVolumeSlider.value);
		});
	}

	protected override void HasBeenActivated()
	{
		// Without a subscription, the demolition option is locked and forced on.
		b3.interactable = FeatureManager.IsSubscriptionActive() != SubscriptionType.None;
		if (!b3.interactable) {
			b3.isOn = true;
		}
		UIPanel_Settings.ActiveSubPanel = gameObject;
		UIMessage.Pause(true);
		AppControl.PauseSimulation();
	}

	protected override void WillResign()
	{
		AppControl.ResumeSimulation();
		UIMessage.Pause(false);
	}
}
