using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One arrow of the line panel (prefab DynamicPrefabs/UILineArrow, with a Button that the panel
/// wires). A selected arrow shows SelectedColor.
/// </summary>
public class UiLineArrow : MonoBehaviour
{
	public Image Target;
	public Color NormalColor = new Color(1f, 1f, 1f, 0.6f);
	public Color SelectedColor = new Color(0.2f, 1f, 0.3f, 1f);

	public void SetSelected(bool selected)
	{
		Target.color = selected ? SelectedColor : NormalColor;
	}
}
