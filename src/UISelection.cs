using UnityEngine;

/// <summary>
/// Keeps the one selected object in the world: selecting tells the new one HasBeenSelected and the
/// one selected before HasBeenDeselected.
/// </summary>
public static class UISelection
{
	static Component _selected;

	public static void Select(Component selected, RaycastHit hit)
	{
		if (_selected != null && _selected != selected)
			_selected.gameObject.SendMessage("HasBeenDeselected", null, SendMessageOptions.DontRequireReceiver);
		_selected = selected;
		if (_selected != null)
			_selected.gameObject.SendMessage("HasBeenSelected", null, SendMessageOptions.DontRequireReceiver);
	}
}
