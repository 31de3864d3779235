using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Texts by key and language, {key:{language:text}}. The bundled texts are read from
/// Resources Config/Localization on first use; a scene adds its own with AddData.
/// </summary>
public static class Localization
{
	// A SystemLanguage name, e.g. "English" or "German"; AppControl sets it at boot.
	public static string currLanguage = "English";

	static JSONNode _data;

	static JSONNode Data
	{
		get {
			if (_data == null) {
				_data = JSON.Parse(Config.Load("Localization"));
				if (_data == null)
					_data = new JSONClass();
			}
			return _data;
		}
	}

	/// <summary>
	/// The text of key in the current language with {0}, {1}.. filled from args, or the key itself
	/// when no text is known.
	/// </summary>
	public static string StringForKey(string key, params string[] args)
	{
		string text = FromListWithFallback(Data[key].AsObject);
		if (text == string.Empty)
			text = key;
		if (args != null) {
			for (int i = 0; i < args.Length; i++)
				text = text.Replace("{" + i + "}", args[i]);
		}
		return text;
	}

	/// <summary>
	/// The entry for currLanguage, else the English one, else the first; "" for none.
	/// </summary>
	public static string FromListWithFallback(JSONClass list)
	{
		if (list == null)
			return string.Empty;
		if (list[currLanguage] != null)
			return list[currLanguage];
		if (list["English"] != null)
			return list["English"];
		foreach (KeyValuePair<string, JSONNode> entry in list)
			return entry.Value;
		return string.Empty;
	}

	/// <summary>
	/// Merges a {key:{language:text}} block; its texts replace those already known.
	/// </summary>
	public static void AddData(JSONNode data)
	{
		foreach (KeyValuePair<string, JSONNode> key in data.AsObject) {
			foreach (KeyValuePair<string, JSONNode> lang in key.Value.AsObject)
				Data[key.Key][lang.Key] = lang.Value;
		}
	}
}
