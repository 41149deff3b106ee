// Stand-in for Unity's WWW and WWWForm: a real HTTP request sent through HttpClient in the background (the
// frame loop polls isDone), or a file read for file:// URLs. As on a fast local network, a request is done by
// the next frame: the frame loop waits for the requests still in flight (at most 30 s) before it steps, so a
// run does not depend on how fast the machine is. A request only goes to a host named in
// EngineHost.HostMap (sent to the mapped 127.0.0.1:port instead) or to this machine; any other address
// the code names fails with an error and is never reached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWW : IDisposable
	{
		static readonly HttpClient _client = new HttpClient();
		static readonly List<Task> _inFlight = new List<Task>();

		readonly string _url;
		readonly Task _task;
		byte[] _bytes;
		string _error;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, WWWForm form) : this(url, form._data.ToArray(), form._headers) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			_url = url;
			_task = Task.Run(() => Send(url, postData, headers));
			lock (_inFlight) _inFlight.Add(_task);
		}

		internal static void AwaitInFlight()
		{
			Task[] tasks;
			lock (_inFlight)
			{
				tasks = _inFlight.ToArray();
				_inFlight.Clear();
			}
			if (tasks.Length > 0) Task.WaitAll(tasks, TimeSpan.FromSeconds(30));
		}

		async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri = new Uri(url);
				if (uri.IsFile)
				{
					_bytes = File.ReadAllBytes(uri.LocalPath);
					return;
				}
				string target;
				if (EngineHost.HostMap.TryGetValue(uri.Host, out target))
					uri = new UriBuilder(uri) { Scheme = "http", Host = target.Split(':')[0], Port = int.Parse(target.Split(':')[1]) }.Uri;
				else if (!uri.IsLoopback)
					throw new HttpRequestException("host " + uri.Host + " is not in EngineHost.HostMap: not reached");
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
				using (HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false))
				{
					_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				_error = e.Message;
			}
		}

		public string url { get { return _url; } }

		public bool isDone { get { return _task.IsCompleted; } }

		public float progress { get { return isDone ? 1f : 0f; } }

		public string error { get { return isDone ? _error : null; } }

		public byte[] bytes { get { return isDone && _bytes != null ? _bytes : new byte[0]; } }

		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

		public void Dispose() { }
	}

	public class WWWForm
	{
		internal readonly List<byte> _data = new List<byte>();
		internal readonly Dictionary<string, string> _headers = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

		public void AddField(string fieldName, string value)
		{
			if (_data.Count > 0) _data.Add((byte)'&');
			_data.AddRange(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value)));
		}
	}
}
