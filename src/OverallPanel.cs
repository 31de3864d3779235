using UnityEngine;

/// <summary>
/// The loading overlay: AppControl shows it while a scene loads and hides it once the scene has
/// loaded. Showing it closes the other panels like any panel.
/// </summary>
public class OverallPanel : UIPanel
{
	protected override void SetupContent() { }
	protected override void HasBeenActivated() { }
	protected override void WillResign() { }

	public void Hide()
	{
		if (gameObject.activeSelf)
			gameObject.SetActive(false);
	}
}
