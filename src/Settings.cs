/*
 * Keeps settings in an encrypted settings.json, split into sections each owned by a SettingHandler
 * registered under a key. Load decrypts the file, lets Apply give each handler its section, reads
 * or creates the install id, and sends HasLoaded. Save waits in a coroutine for a finished Load,
 * then rebuilds the file from its existing contents plus each loaded handler. Handlers must be
 * registered before Load to receive their data and be saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using SimpleJSON;
using System.IO;

public class Settings
{
    private static string file = "settings.json";
    private static string _path = string.Empty;
    /// <summary>
    /// This stays "0" until Load reads a stored id or generates one; NetRequest puts it into each
    /// query path.
    /// </summary>
    private static string _installId = "0";
    private static bool _loaded = false;

    static string basepath()
    {
        if (_path == string.Empty)
        {
            _path = Application.persistentDataPath;
        }
        return _path;
    }


    private static Dictionary<string, SettingHandler> HdlList = null;
    private static Dictionary<string, SettingHandler> GetList()
    {
        if (HdlList == null)
        {
            HdlList = new Dictionary<string, SettingHandler>();
        }
        return HdlList;
    }

    public static string GetInstallId()
    {
        return _installId;
    }

    public enum Message { HasLoaded };

    public delegate void Notification(Message message);
    public static event Notification onNotification;
    public static void Register(string key, SettingHandler hdl)
    {
        // Dictionary.Add throws on a duplicate key, so each key can be registered only once.
        GetList().Add(key, hdl);
    }

    /// <summary>
    /// Every handler is marked loaded even when its section is absent, so Save will write its
    /// current values. A section that is not a JSON object reaches Decode as null.
    /// </summary>
    public static void Apply(JSONClass N)
    {
        foreach (var hdl in GetList())
        {
            if (N[hdl.Key] != null)
            {
                hdl.Value.Decode(N[hdl.Key] as JSONClass);
            }
            hdl.Value.hasLoaded = true;
        }
    }

    public static void SelectFile(string name)
    {
        // The new name applies to later saves too, and the file is reloaded at once.
        file = name;
        Load();
    }

    /// <summary>
    /// Exceptions from reading, decrypting, parsing or a handler are swallowed. _loaded is set
    /// either way, so a pending Save proceeds after a failed or skipped Load.
    /// </summary>
    public static void Load()
    {
        string fileFullname = basepath() + "/" + file;
        Debug.Log("Loading " + fileFullname);
        JSONNode N = null;
        try
        {
            if (File.Exists(fileFullname))
            {
                StreamReader sr = new StreamReader(fileFullname);
                string jstr = sr.ReadToEnd();
                sr.Close();
                Debug.Log("settings json: " + jstr);
                N = JSON.Parse(Encryption.Decrypt(jstr));

                Apply(N as JSONClass);
                _installId = (N["InstallId"] == null) ? null : (string)N["InstallId"];

                // A missing id, or one shorter than 10 characters, is replaced by a MakeGUID value
                // that stays only in memory until the next Save.
                if (_installId == null || _installId.Length < 10)
                {
                    _installId = Numbers.MakeGUID();

                }

                if (onNotification != null)
                    onNotification(Message.HasLoaded);
            }
        }
        catch (System.Exception e) { }

        if (N == null)
            Debug.Log("... failed");

        _loaded = true;
    }

	public static void Save()
	{
		AppControl.Instance().RunCoroutine(_Save);
	}

	/// <summary>
	/// Rereading the file keeps sections whose handlers are unregistered or not loaded; an
	/// unreadable file starts from an empty object.
	/// </summary>
	private static IEnumerator _Save()
	{
		// Wait until load has completed
		while (!_loaded)
			yield return new WaitForSeconds(1.0f);

		string fileFullname = basepath() + "/" + file;
		JSONNode N = null;
		try
		{
			StreamReader sr = new StreamReader(fileFullname);
			string jstr = sr.ReadToEnd();
			sr.Close();
			N = JSON.Parse(Encryption.Decrypt(jstr));
		}
		catch (System.Exception e)
		{
			N = null;
		}

		if (N == null)
		{
			N = new JSONClass();
		}

		N["Signature"] = "DockYourBoatVR";
		N["Version"] = Application.version;
		N["Platform"] = Application.platform.ToString();
		N["InstallId"] = _installId;

		foreach (var hdl in GetList())
		{
			if (hdl.Value.hasLoaded)
			{
				// The section is replaced by a fresh object, so keys that Encode no longer writes
				// disappear from the file.
				N[hdl.Key] = new JSONClass();
				hdl.Value.Encode(N[hdl.Key] as JSONClass);
			}
		}

		Debug.Log("saving to: " + fileFullname);
		StreamWriter sw = new StreamWriter(fileFullname);
		string str = N.ToJSON(0);
		// The file is written encrypted; Load and _Save decrypt it before parsing.
		str = Encryption.Encrypt(str);
		sw.WriteLine(str);
		sw.Close();

		Debug.Log("settings json: " + str);
	}

    // Used to transfer data in NetRequest
    internal static string GetJSON()
    {
        // Unlike Save, this encodes every registered handler whether it has loaded or not, and the
        // output is not encrypted.
        JSONClass N = new JSONClass();
        N["Platform"] = Application.platform.ToString();

        foreach (var hdl in GetList())
        {
            N[hdl.Key] = new JSONClass();
            hdl.Value.Encode(N[hdl.Key] as JSONClass);
        }
        return N.ToJSON(0);

    }
}
