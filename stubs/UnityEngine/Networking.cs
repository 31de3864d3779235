// Stand-in for UnityEngine.UnityWebRequestModule (UnityWebRequest, DownloadHandler, WWWForm): sends real HTTP through one shared
// HttpClient on a worker task; the frame loop polls isDone (the send operation is yieldable). Network failures set isNetworkError and
// error ("Cannot connect to destination host", "Request timeout"); a status >= 400 sets isHttpError and error "HTTP/1.1 <code> <reason>".
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Builds url-encoded form bodies and runs each request as one HTTP send on a worker task,
	/// whose completion the async operation reports as isDone.
	/// </summary>
	public class WWWForm
	{
		readonly StringBuilder fields = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (fields.Length > 0) fields.Append('&');
			fields.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
		}

		public byte[] data => Encoding.UTF8.GetBytes(fields.ToString());
	}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		byte[] body;
		Task task;

		public string url { get; set; }
		public string method { get; set; }
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get; private set; }
		public long responseCode { get; private set; }
		public bool isDone => task != null && task.IsCompleted;

		public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri, method = "GET" };

		public static UnityWebRequest Post(string uri, WWWForm formData) =>
			new UnityWebRequest { url = uri, method = "POST", body = formData.data };

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			task ??= Task.Run(Send);
			return new UnityWebRequestAsyncOperation(this);
		}

		async Task Send()
		{
			using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
			try
			{
				using var msg = new HttpRequestMessage(new HttpMethod(method), url);
				if (body != null)
				{
					msg.Content = new ByteArrayContent(body);
					msg.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				using var res = await client.SendAsync(msg, cts.Token).ConfigureAwait(false);
				byte[] bytes = await res.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
				responseCode = (long)res.StatusCode;
				if (downloadHandler != null) downloadHandler.data = bytes;
				if (responseCode >= 400)
				{
					isHttpError = true;
					error = "HTTP/1.1 " + responseCode + " " + res.ReasonPhrase;
				}
			}
			catch (OperationCanceledException)
			{
				isNetworkError = true;
				error = "Request timeout";
			}
			catch (Exception)
			{
				isNetworkError = true;
				error = "Cannot connect to destination host";
			}
		}

		/// <summary>
		/// Dispose has an empty body, so nothing is released or aborted and a running send still
		/// completes, unlike Unity, where Dispose frees the request's resources.
		/// </summary>
		public void Dispose() { }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

		public UnityWebRequest webRequest { get; }
		public override bool isDone => webRequest.isDone;
	}

	public abstract class DownloadHandler
	{
		public byte[] data { get; internal set; }
		public string text => data == null ? null : Encoding.UTF8.GetString(data);
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
