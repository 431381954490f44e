// Stand-in for the engine's WWW: real HTTP through the framework's HttpClient. Without post data
// it sends a GET, with it a POST; a coroutine that yields it waits until it is done.
namespace UnityEngine {
	using System;
	using System.Collections.Generic;
	using System.Net.Http;
	using System.Text;
	using System.Threading.Tasks;

	public class WWW {
		private static readonly HttpClient s_Client = new HttpClient();
		private readonly Task m_Task;

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			responseHeaders = new Dictionary<string, string>();
			m_Task = Send(url, postData, headers);
		}

		public bool isDone {
			get { return m_Task.IsCompleted; }
		}

		/// <summary>
		/// Null on success; the status line for a status of 400 or more, or why no reply came.
		/// </summary>
		public string error { get; private set; }

		public byte[] bytes { get; private set; }

		public string text {
			get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); }
		}

		/// <summary>
		/// The reply's status line under "STATUS"; empty when no reply came.
		/// </summary>
		public Dictionary<string, string> responseHeaders { get; private set; }

		private async Task Send(string url, byte[] postData, Dictionary<string, string> headers) {
			try {
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) {
					request.Content = new ByteArrayContent(postData);
				}
				foreach (var header in headers) {
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null) {
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}

				using (var response = await s_Client.SendAsync(request)) {
					bytes = await response.Content.ReadAsByteArrayAsync();
					var status = (int) response.StatusCode + " " + response.ReasonPhrase;
					responseHeaders["STATUS"] = "HTTP/" + response.Version + " " + status;
					if ((int) response.StatusCode >= 400) {
						error = status;
					}
				}
			} catch (Exception exception) {
				error = exception.Message;
			}
		}
	}
}
