// Stand-in for the ad service: registers the app, hands out its source id, serves the
// interstitial descriptions of interstitials.json in turn with their placeholder images, and
// prints the impressions and clicks it is told of. Every request but an image's must carry the
// app id and signature it was started with as Basic authorization.
namespace AdService {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Text.Json;
	using System.Threading;

	public class AdServer {
		private readonly HttpListener m_Listener = new HttpListener();
		private readonly string m_BaseUrl;
		private readonly string m_Authorization;
		private readonly string m_SourceId;
		private readonly List<string> m_Interstitials = new List<string>();
		private readonly List<string> m_Events = new List<string>();
		private int m_Next;

		public AdServer(int port, string appId, string appSignature, string dataFile) {
			m_BaseUrl = "http://127.0.0.1:" + port;
			m_Authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(appId + ":" + appSignature));
			m_SourceId = "source-" + appId;
			using (var document = JsonDocument.Parse(File.ReadAllText(dataFile))) {
				foreach (var interstitial in document.RootElement.EnumerateArray()) {
					m_Interstitials.Add(interstitial.GetRawText().Replace("{host}", m_BaseUrl));
				}
			}
			m_Listener.Prefixes.Add(m_BaseUrl + "/");
		}

		/// <summary>
		/// The impressions and clicks reported so far, as printed.
		/// </summary>
		public string[] events {
			get { lock (m_Events) { return m_Events.ToArray(); } }
		}

		public void Start() {
			m_Listener.Start();
			new Thread(() => {
				while (m_Listener.IsListening) {
					HttpListenerContext context;
					try {
						context = m_Listener.GetContext();
					} catch (HttpListenerException) {
						return;
					}
					Handle(context);
				}
			}) { IsBackground = true }.Start();
			Console.WriteLine("Ad service stand-in on " + m_BaseUrl);
		}

		public void Stop() {
			m_Listener.Close();
		}

		private void Handle(HttpListenerContext context) {
			var request = context.Request;
			var path = request.Url.AbsolutePath.Trim('/').Split('/');
			var post = request.HttpMethod == "POST";
			string body;
			using (var reader = new StreamReader(request.InputStream)) {
				body = reader.ReadToEnd();
			}

			if (path[0] == "images" && !post) {
				var file = Path.Combine(AppContext.BaseDirectory, "images", path[path.Length - 1]);
				if (File.Exists(file)) {
					Reply(context, 200, File.ReadAllBytes(file), "image/png");
				} else {
					Reply(context, 404, "{\"error\": \"no such image\"}");
				}
			} else if (request.Headers["Authorization"] != m_Authorization) {
				Reply(context, 401, "{\"error\": \"unknown app id or signature\"}");
			} else if (post && path.Length == 2 && path[1] == "start") {
				Reply(context, 200, "{}");
			} else if (post && path.Length == 2 && path[1] == "configuration") {
				Reply(context, 200, "{\"source_id\": \"" + m_SourceId + "\"}");
			} else if (!post && path.Length == 4 && path[1] == "sources" && path[3] == "interstitial") {
				if (m_Interstitials.Count == 0) {
					Reply(context, 203, "{\"details\": [{\"reason\": {\"message\": \"no interstitials to serve\"}}]}");
				} else {
					Reply(context, 200, m_Interstitials[m_Next++ % m_Interstitials.Count]);
				}
			} else if (post && path.Length == 4 && path[1] == "interstitials") {
				string sourceId;
				using (var document = JsonDocument.Parse(body)) {
					sourceId = document.RootElement.GetProperty("source_id").GetString();
				}
				var line = path[3] + " " + path[2] + " source_id=" + sourceId;
				lock (m_Events) {
					m_Events.Add(line);
				}
				Console.WriteLine(line);
				Reply(context, 200, "{}");
			} else {
				Reply(context, 404, "{\"error\": \"no such route\"}");
			}
		}

		private static void Reply(HttpListenerContext context, int status, string json) {
			Reply(context, status, Encoding.UTF8.GetBytes(json), "application/json");
		}

		private static void Reply(HttpListenerContext context, int status, byte[] bytes, string contentType) {
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>
		/// Arguments: port, app id, app signature, and optionally the data file.
		/// </summary>
		public static void Main(string[] args) {
			var dataFile = args.Length > 3 ? args[3] : Path.Combine(AppContext.BaseDirectory, "interstitials.json");
			new AdServer(int.Parse(args[0]), args[1], args[2], dataFile).Start();
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
