using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;

/// <summary>
/// One web request of NetRequest: a GET of url, or a form POST when data is set. NetRequest creates
/// and sends www.
/// </summary>
public class WWWRequest
{
	public string url;
	public Dictionary<string, string> data;
	public UnityWebRequest www;

	public WWWRequest(string aUrl)
	{
		url = aUrl;
	}

	/// <summary>
	/// The reply body; null when nothing was received.
	/// </summary>
	public byte[] GetBytes()
	{
		return www.downloadHandler != null ? www.downloadHandler.data : null;
	}

	public JSONClass dataAsJSON()
	{
		JSONClass N = new JSONClass();
		foreach (KeyValuePair<string, string> d in data)
			N[d.Key] = d.Value;
		return N;
	}

	public WWWForm dataAsForm()
	{
		WWWForm form = new WWWForm();
		foreach (KeyValuePair<string, string> d in data)
			form.AddField(d.Key, d.Value);
		return form;
	}
}
