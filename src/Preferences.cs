/*
 * Keeps preferences in one static JSON object. Load replaces it from prefs.json and Save writes it
 * back in full. Getters return the preset for missing keys, and setters change memory only until
 * Save runs. Load keeps the current object when no file exists and starts empty when parsing
 * yields null. Booleans are stored as 1 and 0.
 */
using UnityEngine;

using SimpleJSON;
using System.IO;

// Player preferences, stored as a JSON text file in the persistent data path
public class Preferences
{
    private static JSONNode N = new JSONClass();
    private static string file = "prefs.json";
    private static string _path = string.Empty;
    static string basepath()
    {
        // The persistent data path is fetched on first use and reused afterwards.
        if (_path == string.Empty)
        {
            _path = Application.persistentDataPath;
        }
        return _path;
    }
    public static void Load()
    {
        string fileFullname = basepath() + "/" + file;
        Debug.Log("Loading " + fileFullname);

        if (File.Exists(fileFullname))
        {
            StreamReader sr = new StreamReader(fileFullname);
            N = JSON.Parse(sr.ReadToEnd());
            sr.Close();
        }
        if (N == null)
            N = new JSONClass();
    }

	public static void Save()
	{
        string fileFullname = basepath() + "/" + file;
        Debug.Log("saving to: " + fileFullname);
        StreamWriter sw = new StreamWriter(fileFullname);
		sw.WriteLine(N.ToJSON(0));
		sw.Close();
	}

	public static bool Exists(string key)
	{
		return (N[key] != null);
	}

	public static bool GetBool(string key, bool preset)
	{
		// Any nonzero integer reads as true; a stored 2 gives true.
		return (N[key] != null ? N[key].AsInt != 0 : preset);
	}

	public static float GetFloat(string key, float preset)
	{
		return (N[key] != null ? N[key].AsFloat : preset);
	}

	public static int GetInt(string key, int preset)
	{
		return (N[key] != null ? (N[key].AsInt) : preset);
	}

	public static string GetString(string key, string preset)
	{
		return (N[key] != null ? (string)N[key] : preset);
	}

	public static void SetBool(string key, bool v)
	{
		N[key].AsInt = (v ? 1 : 0);
	}

	public static void SetFloat(string key, float v)
	{
		N[key].AsFloat = v;
	}

	public static void SetInt(string key, int v)
	{
		N[key].AsInt = v;
	}

	public static void SetString(string key, string v)
	{
		N[key] = v;
	}

    // Used to trnsfer data in  NetRequest
    internal static string GetJSON()
    {
        // This is the same unindented JSON that Save writes to the file.
        return N.ToJSON(0);
    }
}
