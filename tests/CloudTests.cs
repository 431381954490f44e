/*
 * Tests JSON parsing and writing, the Rest wrapper over a WWW creator, and the form factor
 * calculation. Also holds fakes shared by the other test files. Parallel runs are switched off for
 * the assembly, since several tests set shared static Screen, Input and Game state.
 * FakeRestProvider records requests and answers the newest one. FakeWWWCreator keeps the last
 * request's data and callback so a test can answer it by hand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Cloud;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Advertisements.Tests {
	public class CloudTests {
		[Fact]
		public void JsonReadsAndWritesObjectsArraysAndValues() {
			// The input uses every kind of JSON value, and both serialized and ToString must give
			// it back exactly. That requires key order to be kept and 3 to be written without a
			// decimal point.
			var text = "{\"a\":\"x&y\",\"n\":3,\"f\":0.5,\"t\":true,\"no\":false,\"z\":null,\"o\":{\"k\":\"v\"},\"l\":[{\"i\":1},{\"i\":2}]}";
			var json = JSON.From(text);

			Assert.Equal("x&y", json.ToString("a"));
			Assert.Equal(3, json.ToInt("n"));
			Assert.Equal(0.5f, json.ToFloat("f"));
			Assert.Equal(true, json.fields["t"]);
			Assert.True(json.ContainsKey("z"));
			Assert.Equal("v", json.ToJSON("o").fields["k"]);
			var list = json.ToArray<JSON>("l");
			Assert.Equal(2, list[1].ToInt("i"));
			Assert.Equal(text, json.serialized);
			Assert.Equal(text, json.ToString());

			var built = new JSON();
			built["s"] = "q";
			// An empty array added straight to fields serializes as [].
			built.fields.Add("e", new JSON[] { });
			Assert.Equal("{\"s\":\"q\",\"e\":[]}", built.serialized);
			// A top-level array is rejected; From accepts only an object here.
			Assert.ThrowsAny<Exception>(() => JSON.From("[1]"));
		}

		[Fact]
		public void RestSendsCredentialsAndReportsStatusBodyOrNoReply() {
			var www = new FakeWWWCreator();
			var responses = new List<RestResponse>();
			var rest = new Rest(www, new FakeLog());
			rest.Execute(new RestParams {
				verb = RestVerb.Post, url = "http://127.0.0.1/x", acceptType = "application/json",
				username = "app", password = "sig", body = JSON.From("{\"k\":1}"),
				customHeaders = new Dictionary<string, string> { { "X-Test", "1" } },
				resultCallback = responses.Add
			});

			// Credentials go as HTTP Basic auth: the UTF-8 Base64 of "app:sig".
			Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("app:sig")), www.headers["Authorization"]);
			Assert.Equal("application/json", www.headers["Accept"]);
			Assert.Equal("application/json", www.headers["Content-Type"]);
			Assert.Equal("1", www.headers["X-Test"]);
			Assert.Equal("{\"k\":1}", Encoding.UTF8.GetString(www.postData));

			// An error status with a JSON body still yields a response carrying both the status
			// and the parsed body.
			www.callback(new WWWResponse { statusCode = 401, error = "401 Unauthorized", text = "{\"error\":\"no\"}" });
			Assert.Equal(401, responses[0].statusCode);
			Assert.Equal("no", responses[0].body.fields["error"]);

			// An unparsable body keeps the status but leaves body null.
			www.callback(new WWWResponse { statusCode = 200, text = "not json" });
			Assert.Equal(200, responses[1].statusCode);
			Assert.Null(responses[1].body);

			// An error with no status code counts as no reply and is reported as a null response.
			www.callback(new WWWResponse { error = "refused" });
			Assert.Null(responses[2]);

			// A GET sends no post data and no Content-Type header.
			rest.Execute(new RestParams { verb = RestVerb.Get, url = "http://127.0.0.1/y" });
			Assert.Null(www.postData);
			Assert.False(www.headers.ContainsKey("Content-Type"));
		}

		[Fact]
		public void FormFactorFollowsTheScreenDiagonal() {
			// The screen stays fixed here; only the argument changes, and it moves the result from
			// Phone at 0 to Tablet at 190.
			Screen.width = 1280;
			Screen.height = 720;
			Screen.dpi = 320;
			Assert.Equal(FormFactor.Phone, SystemInfoProvider.CalculateFormFactor(0));
			Assert.Equal(FormFactor.Tablet, SystemInfoProvider.CalculateFormFactor(190));
		}
	}

	/// <summary>
	/// Keeps only the latest request; invoking callback answers that request.
	/// </summary>
	internal class FakeWWWCreator : IWWWCreator {
		public Dictionary<string, string> headers;
		public byte[] postData;
		public Action<WWWResponse> callback;

		public void Create(string url, byte[] postData, Dictionary<string, string> headers, Action<WWWResponse> resultCallback) {
			this.postData = postData;
			this.headers = headers;
			callback = resultCallback;
		}
	}

	internal class FakeLog : ILog {
		public readonly List<string> errors = new List<string>();

		public void LogError(string message) { errors.Add(message); }
		public void LogDebug(string logMessage) {}
		public void LogWarning(string message) {}
	}

	/// <summary>
	/// Serves as both provider and REST client, handing out itself. Reply answers only the newest
	/// recorded request, parsing the body unless it is null.
	/// </summary>
	internal class FakeRestProvider : IRestProvider, IRest {
		public readonly List<RestParams> requests = new List<RestParams>();

		public IRest Provide() { return this; }
		public void Execute(RestParams restParams) { requests.Add(restParams); }

		public void Reply(int statusCode, string body) {
			requests[requests.Count - 1].resultCallback(new RestResponse { statusCode = statusCode, body = body == null ? null : JSON.From(body) });
		}
	}

	/// <summary>
	/// Returns a fixed app id and signature, and synchronously hands back whatever sourceId holds
	/// at call time.
	/// </summary>
	internal class FakeRegistration : ICloudRegistration {
		public string sourceId;

		public string appId { get { return "app"; } }
		public string appSignature { get { return "sig"; } }
		public void GetSourceId(Action<string> resultCallback) { resultCallback(sourceId); }
	}

	/// <summary>
	/// Supplies device id "d" by default; tests swap in an empty dictionary to mean no device.
	/// </summary>
	internal class FakeSystemInfo : ISystemInfoProvider {
		public Dictionary<string, string> info = new Dictionary<string, string> { { "device_unique_id", "d" } };

		public Dictionary<string, string> Provide() { return info; }
	}
}
