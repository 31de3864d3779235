using UnityEngine;

/// <summary>
/// An audio sample: its Resources path and the clip loaded from it.
/// </summary>
public class AEFile
{
	public string Path;
	public AudioClip clip;

	public AEFile(string path)
	{
		Path = path;
		clip = Resources.Load<AudioClip>(path);
		if (clip == null)
			Debug.LogWarning("Cannot load audio sample " + path);
	}
}
