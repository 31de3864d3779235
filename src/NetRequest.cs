/*
 * Sends API requests through one MonoBehaviour instance and returns either the raw response bytes
 * or the "payload" field of a JSON response. APICallJson wraps APICallRaw. APICallRaw builds the
 * URL from module, install id and endpoint, checks a per-endpoint cache file according to
 * CachePolicy, and then goes through Send to the instance's coroutine. Send only works after Awake
 * has set _instance; before that the request is dropped with a warning and no callback runs. A
 * static pending counter is reported through onNotification when each network request begins and
 * ends, and AddUserDetailsToNextRequest makes the next call carry preferences and settings.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

using System;
using System.Text;
using SimpleJSON;
using System.Collections.Generic;
using System.Security.Cryptography;

public class NetRequest : MonoBehaviour
{
    public static bool useSSL = true;           // if this works, we all in SECURE mode
    public static string homebaseSSL = "https://secure.api.example/";
    public static string homebaseStd = "http://api.example/";


    private static NetRequest _instance = null;

    // Generic url for all API calls
    public static string homebase
    {
        // This is read on every call, so when Awake changes useSSL from the UseSSL preference,
        // every later request uses the new base without rebuilding queries.
        get { return useSSL ? homebaseSSL : homebaseStd; }
    }

    public enum CachePolicy { Never, LocalFirst, RemoteFirst };

    // Duo function that calls the raw API and decodes the JSON payload. 
    public delegate void ApiCallbackJson(JSONNode N, string error = null);
    /// <summary>
    /// doneFn gets N["payload"] only when there is no error and the parsed body has a payload key.
    /// Otherwise it gets null plus the error, which is null if the body simply lacked a payload.
    /// Cached bytes always arrive with a null error, so they are parsed like a fresh response. With
    /// no doneFn the body is never parsed.
    /// </summary>
    public static void APICallJson(string module, string endpoint, Dictionary<string, string> data = null, ApiCallbackJson doneFn = null, CachePolicy cachePolicy = CachePolicy.Never)
    {
        APICallRaw(module, endpoint, data, (byte[] result, string error) =>
        {
            if (doneFn == null)
                return;
            if (error == null)
            {
                JSONNode N = JSON.Parse(Encoding.UTF8.GetString(result));
                if (N["payload"] != null)
                {
                    doneFn(N["payload"], error);
                    return;
                }
            }
            doneFn(null, error);
        }, cachePolicy);

    }


    public delegate void ApiCallbackRaw(byte[] result, string error = null);
    /// <summary>
    /// IgnoreError only hides the on-screen message. On failure doneFn gets either cached bytes
    /// with no error, or null with the request's error.
    /// </summary>
    public static void APICallRaw(string module, string endpoint, Dictionary<string, string> data = null, ApiCallbackRaw doneFn = null, CachePolicy cachePolicy = CachePolicy.Never, bool IgnoreError = false)
    {
        // The flag is used up by the next call even if that call is answered from cache. A null
        // data is replaced here, which also makes _get send a POST.
        if (_addDetails)
        {
            if (data == null)
            {
                data = new Dictionary<string, string>();
            }
            data["prefs"] = Preferences.GetJSON();
            data["settings"] = Settings.GetJSON();
            _addDetails = false;
        }

        // Example: module "user" and endpoint "a/b" give the query "user/<install id>/a/b" and the
        // cache name "user-a.b". The cache name is appended directly to the cache folder path.
        string query = module + "/" + Settings.GetInstallId() + "/" + endpoint;
        string file_id = (module + "-" + endpoint).Replace("/", ".");
        string localfile = AppControl.PersistentDataPath("cache") + file_id;
        bool displayError = !IgnoreError;


        byte[] filedata = null;
        // LocalFirst answers from an existing cache file without any network call. RemoteFirst
        // always goes to the network but hides the error message when a cache file exists to fall
        // back on.
        switch (cachePolicy)
        {
            case CachePolicy.LocalFirst:
                if (System.IO.File.Exists(localfile))
                {
                    filedata = System.IO.File.ReadAllBytes(localfile);
                }
                break;
            case CachePolicy.RemoteFirst:
                if (System.IO.File.Exists(localfile))
                {
                    displayError = false;
                }
                break;
        }

        if (filedata != null)
        {
            // local file is supposed to exist. Return it.
            if (doneFn != null) doneFn(filedata);
            return;
        }

        // The counter goes up before the request so listeners see Begin with the new total; the
        // Done path clamps it at zero.
        _pendingCount++;
        if (onNotification != null) onNotification(Message.Begin, _pendingCount);
        Send(new WWWRequest(homebase + query) { data = data }, (WWWRequest r) =>
        {
            _pendingCount--;
            if (_pendingCount < 0) _pendingCount = 0;
            if (onNotification != null) onNotification(Message.Done, _pendingCount);
            // Bytes are saved only on success and only after doneFn has run, so a failed request
            // never overwrites the cache.
            filedata = r.GetBytes();
            if (r.www.error == null)
            {
                if (doneFn != null) doneFn(filedata, r.www.error);
                if (cachePolicy != CachePolicy.Never)
                {
                    System.IO.File.WriteAllBytes(localfile, filedata);
                }
            }
            else
            {
                Debug.LogError(r.www.error);
                if (displayError)
                {
                    UIMessage.DisplayCentered("network.error", 0, r.www.error);
                }
                // This fallback runs under every policy, including Never, whenever a cache file
                // from an earlier call exists.
                if (System.IO.File.Exists(localfile))
                {
                    Debug.Log("... using local file " + localfile);
                    filedata = System.IO.File.ReadAllBytes(localfile);
                    if (doneFn != null) doneFn(filedata);
                }
                else
                {
                    if (doneFn != null) doneFn(null, r.www.error);
                }
            }
        });
    }

    public static void test() {
       
    }



    public static event Notification onNotification;

    private static int _pendingCount = 0;
    public enum Message { Begin, Done };
    public delegate void Notification(Message msg, int pendingCount);

    public delegate void WebDoneCallback(WWWRequest r);

    public static void Send(WWWRequest r, WebDoneCallback del)
    {
        Debug.Log("NetRequest: " + r.url);
        if (_instance != null)
        {
            _instance.Get(r, del);
        }
        else
        {
            Debug.LogWarning("NetRequest is not available or disabled!");
        }
    }


    void Awake()
    {
        // A later Awake replaces the instance Send uses. UseSSL defaults to true when the
        // preference is missing, and its value is whatever Preferences holds at this moment.
        _instance = this;
        useSSL = Preferences.GetBool("UseSSL", true);
    }

    public void Get(WWWRequest r, WebDoneCallback del)
    {
        StartCoroutine(_get(r, del));
    }

    IEnumerator _get(WWWRequest r, WebDoneCallback del)
    {
        if (r.data == null)
        {
            r.www = UnityWebRequest.Get(r.url);
        }
        else
        {
            var json = r.dataAsJSON().ToString();
            Debug.Log("JSON Payload=" + json);
            r.www = UnityWebRequest.Post(r.url, r.dataAsForm());
        }
        r.www.timeout = 7;
        
        yield return r.www.SendWebRequest();
        del(r);
    }

    // Make the next request send preferences and settings to the api
    //   Note: This is hacky. A reference shouldbe passed on to NetRequest, that can provide the needed data. Now just trick it.
    static bool _addDetails = false;

    internal static void AddUserDetailsToNextRequest()
    {
        _addDetails = true;
    }
}
