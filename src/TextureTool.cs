/*
 * Fetches image bytes, preferring the local cache, decodes them into a texture and passes it on. A
 * null result produces no callback.
 */
using UnityEngine;

public class TextureTool
{
	public delegate void TextureResponse (Texture2D texture);

	public static void LoadFromNet (string apiModule, string data, TextureResponse response)
	{
		NetRequest.APICallRaw (apiModule, data, null, delegate(byte [] result, string error) 
			{
			
			if (result != null)
			{
				var t = new Texture2D (1, 1);
				t.LoadImage (result);

				response.Invoke (t);
			}
		}, NetRequest.CachePolicy.LocalFirst);
	}
}
