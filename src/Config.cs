/*
 * Loads a text asset from Resources under the Config folder and returns its text.
 */
using UnityEngine;

public class Config
{
	public static string Load(string file, bool ignoreError=false)
	{
		TextAsset asset = Resources.Load<TextAsset>("Config/"+file);
		if (asset != null) {
			return asset.text;
		} else {
			if (! ignoreError) {
				Debug.LogError("Cannot load config "+file);
			}
			// A missing asset returns an empty string rather than null; ignoreError only
			// suppresses the error log.
			return string.Empty;
		}
	}
}
