using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lives on the "RopeControl" object. Releases the player's ropes when their button is tapped.
/// </summary>
public class RopeControl : MonoBehaviour
{
	static List<Rope> _releasing = new List<Rope>();

	/// <summary>
	/// Takes a player's rope down. A rope already coming down is left alone, so a second tap does
	/// not start a second release.
	/// </summary>
	public static void ToggleForRope(Rope rope)
	{
		_releasing.RemoveAll(r => r == null);
		if (rope == null || rope.owner != Rope.Owner.Player || _releasing.Contains(rope))
			return;
		_releasing.Add(rope);
		rope.UnmountAndDestroy();
	}
}
