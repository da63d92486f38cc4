// Stand-in for the Unity engine: WWW posts for real over HTTP in the background, WWWForm builds its body.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		// Keeps no cookies of its own: the Cookie header the caller gives is the one sent.
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
		readonly Task sending;

		public string text { get; private set; } = string.Empty;
		public string error { get; private set; }
		public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
		public bool isDone => sending.IsCompleted;

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			sending = Task.Run(() => Send(url, postData, headers));
		}

		async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(postData) };
				foreach (var header in headers)
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				using var response = await client.SendAsync(request);
				foreach (var header in response.Headers.Concat(response.Content.Headers))
					responseHeaders[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
				text = await response.Content.ReadAsStringAsync();
				if (!response.IsSuccessStatusCode)
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		// The request and its reply are released as soon as the reply is read: nothing is left to free.
		public void Dispose() { }
	}

	public class WWWForm
	{
		readonly MultipartFormDataContent content = new MultipartFormDataContent();

		public void AddField(string fieldName, string value) => content.Add(new StringContent(value), fieldName);

		public byte[] data => content.ReadAsByteArrayAsync().Result;

		public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = content.Headers.ContentType.ToString() };
	}
}
