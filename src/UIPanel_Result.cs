/*
 * Shows a localized health summary with the simulation paused, listing damages if any, with a
 * closing line chosen by subscription state. The OK button resumes the simulation and, after 0.2
 * s, opens the settings screen on the sub-panel for the current subscription state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIPanel_Result : UIPanel
{
	public GameObject GotoIfSubscribed;
	public GameObject GotoIfUnsubscribed;

	protected override void SetupContent()
	{
		Button btn = WorldTool.FindGameObject("UIButtonResultOk").GetComponent<Button>();

		btn.onClick.AddListener(() => { 
			AppControl.ResumeSimulation();
			// _laterActivate opens settings 0.2 s after the button press.
			Invoke("_laterActivate", 0.2f);
		});

	}

	void _laterActivate()
	{
		if (FeatureManager.IsSubscriptionActive() == SubscriptionType.None) {
			UIPanel_Settings.Activate(GotoIfUnsubscribed);
		} else {
			UIPanel_Settings.Activate(GotoIfSubscribed);
		}
	}

	protected override void HasBeenActivated()
	{
		AppControl.PauseSimulation();

		var ct = GetComponentInChildren<TextMeshProUGUI>();
		string[] notices = Player.Health().GetSummary(true);
		
		// Both closing keys take the subscription suffix chosen here.
		string ending = FeatureManager.IsSubscriptionActive() == SubscriptionType.None ? ".unsubscribed" : ".subscribed";
		// Damages are listed one per line between a heading and a closing note; with no damages,
		// the ok text is shown instead.
		if (notices.Length > 0) {
			ct.text = Localization.StringForKey("health.summary.damages")+"\n\n";
			ct.text += string.Join("\n", notices);
			ct.text += "\n\n" + Localization.StringForKey("health.summary.damages.more" + ending);
		} else {
			ct.text = Localization.StringForKey("health.summary.ok");
			ct.text += "\n\n" + Localization.StringForKey("health.summary.ok.more" + ending);
		}
	}

	protected override void WillResign()
	{
		UIPanel.ShowStickies ();
		AppControl.ResumeSimulation();
	}
}
