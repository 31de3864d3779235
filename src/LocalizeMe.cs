/*
 * Replaces an attached Text or TextMeshPro label with its localized form, using the trimmed
 * original text as key. If Delegate is set, its callback component does the lookup. Text is
 * checked first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LocalizeMe : MonoBehaviour, ILocalisationCallback
{
	public GameObject Delegate;
	string key;

	void Start()
	{
		ILocalisationCallback cb = this;
		if (Delegate != null)
			cb = Delegate.GetComponent<ILocalisationCallback> ();

		Text t = gameObject.GetComponent<Text> ();
		if (t != null)
		{
			key = t.text.Trim();
			t.text = cb.LocalizeKey (key);
			return;
		}

		TextMeshProUGUI tm = gameObject.GetComponent<TextMeshProUGUI> ();
		if (tm != null)
		{
			key = tm.text.Trim();
			tm.text = cb.LocalizeKey (key);
			return;
		}
	}

	string ILocalisationCallback.LocalizeKey (string k)
	{
		return Localization.StringForKey (k);
	}
}
