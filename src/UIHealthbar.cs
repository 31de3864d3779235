using UnityEngine;

/// <summary>
/// Shows the boat's health: the bar is scaled in x from 0 (wrecked) to 1 (no damage).
/// </summary>
public class UIHealthbar : MonoBehaviour
{
	public Transform Bar;

	public void SetHealthValue(float value)
	{
		Vector3 s = Bar.localScale;
		s.x = Mathf.Clamp(value, 0, 1);
		Bar.localScale = s;
	}
}
