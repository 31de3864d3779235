/*
 * Checks that a camera exists and renders into a target texture, then disables it so it stops
 * rendering by itself each frame.
 */
using UnityEngine;

public class CameraTool : MonoBehaviour
{
	public static void CheckForTargetTexture(Camera c)
	{
		if (c == null) {
			throw new UnityException("Missing Camera");
		}
		if (c.targetTexture == null) {
			throw new UnityException("Camera "+c.name+" needs a target texture");
		}
		c.enabled = false;
	}
}
