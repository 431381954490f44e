/*
 * Tests ApiClient and CloudRegistrationImpl against a fake REST provider. The fake records every
 * request and replays a chosen status and body to the newest one. Clients are built over the
 * shared recorder, so request and result indices keep adding up across calls within one test. The
 * ApiClient tests check how each status maps to messages and a retry flag, and that nothing is
 * sent without a source id. The registration tests check retries, the started flag and caching of
 * the source id.
 */
using System.Collections.Generic;
using UnityEngine.Advertisements;
using UnityEngine.Cloud;
using Xunit;

namespace Advertisements.Tests {
	public class ClientTests {
		private readonly FakeRestProvider m_Rest = new FakeRestProvider();
		private readonly FakeRegistration m_Registration = new FakeRegistration { sourceId = "src" };
		private readonly List<InterstitialDescriptionDownloadResult> m_Results = new List<InterstitialDescriptionDownloadResult>();

		/// <summary>
		/// A fresh client is made per call, but requests and results pile up in the shared lists.
		/// So the third call's request is requests[2], and its result is always the last entry.
		/// </summary>
		private InterstitialDescriptionDownloadResult Download(int statusCode, string body) {
			new ApiClient(m_Rest, m_Registration, new FakeLog()).DownloadInterstitialDescription(1, m_Results.Add);
			m_Rest.Reply(statusCode, body);
			return m_Results[m_Results.Count - 1];
		}

		[Fact]
		public void ApiClientReadsRefusalsAndUnparsableReplies() {
			var refused = Download(401, "{\"error\":\"x\"}");
			Assert.Contains("unknown App ID or signature", refused.GetMessages(Log.LogLevel.ERROR));
			Assert.False(refused.canRetry);

			// A 203 reply carries its reason under details[].reason.message. The test expects that
			// text as a warning only, with no error and no retry.
			var empty = Download(203, "{\"details\":[{\"reason\":{\"message\":\"none left\"}}]}");
			Assert.Contains("none left", empty.GetMessages(Log.LogLevel.WARN));
			Assert.Equal("", empty.GetMessages(Log.LogLevel.ERROR));
			Assert.False(empty.canRetry);

			// A 200 body holding only an id cannot be parsed into a description. Unlike the
			// refusals above, this case may be retried.
			var unparsable = Download(200, "{\"interstitial_id\":\"ad-1\"}");
			Assert.Contains("Unable to parse interstitial description", unparsable.GetMessages(Log.LogLevel.ERROR));
			Assert.Null(unparsable.interstitialDescription);
			Assert.True(unparsable.canRetry);
			Assert.EndsWith("/service/sources/src/interstitial", m_Rest.requests[2].url);
			Assert.Equal("1", m_Rest.requests[2].customHeaders["X-Unity-Ads-AttemptCount"]);

			// With a null source id the client reports a null result and sends nothing, so the
			// count stays at the three earlier downloads.
			m_Registration.sourceId = null;
			new ApiClient(m_Rest, m_Registration, new FakeLog()).DownloadInterstitialDescription(1, m_Results.Add);
			Assert.Null(m_Results[3]);
			Assert.Equal(3, m_Rest.requests.Count);
		}

		[Fact]
		public void ApiClientReportsImpressionsAndClicksWithTheSourceId() {
			var client = new ApiClient(m_Rest, m_Registration, new FakeLog());
			client.SendImpression(InterstitialEventType.Displayed, "ad-1");
			client.SendImpression(InterstitialEventType.Clicked, "ad-1");

			Assert.EndsWith("/service/interstitials/ad-1/impression", m_Rest.requests[0].url);
			Assert.EndsWith("/service/interstitials/ad-1/click", m_Rest.requests[1].url);
			Assert.All(m_Rest.requests, request => {
				Assert.Equal(RestVerb.Post, request.verb);
				Assert.Equal("src", request.body.fields["source_id"]);
			});
		}

		[Fact]
		public void RegistrationRetriesOnlyMissingRepliesAndStartsOnlyOn200() {
			var registration = new CloudRegistrationImpl(m_Rest, new FakeSystemInfo());
			registration.Start("app", "sig");
			// Each pass answers the newest request with a null response, meaning no reply. Three
			// requests in all means two retries, then the client gives up without starting.
			for (int i = 0; i < 3; i++) {
				m_Rest.requests[m_Rest.requests.Count - 1].resultCallback(null);
			}
			Assert.Equal(3, m_Rest.requests.Count);
			Assert.False(registration.started);

			registration = new CloudRegistrationImpl(m_Rest, new FakeSystemInfo());
			registration.Start("app", "sig");
			// A 401 is not retried: exactly one more request is made, the fourth overall, and it
			// carries the device id "d" from the fake system info.
			m_Rest.Reply(401, "{}");
			Assert.False(registration.started);
			Assert.Equal(4, m_Rest.requests.Count);
			Assert.Equal("d", m_Rest.requests[3].body.fields["device_unique_id"]);
		}

		[Fact]
		public void RegistrationCachesTheSourceIdAndSendsNothingWithoutADevice() {
			var ids = new List<string>();
			var registration = new CloudRegistrationImpl(m_Rest, new FakeSystemInfo());
			// The first call triggers registration and waits for the reply. The second is answered
			// from the cached id without a new request.
			registration.GetSourceId(ids.Add);
			m_Rest.Reply(200, "{\"source_id\":\"s-1\"}");
			registration.GetSourceId(ids.Add);
			Assert.Equal(new[] { "s-1", "s-1" }, ids);
			Assert.Single(m_Rest.requests);

			// An info dictionary without device_unique_id sends no registration, and GetSourceId
			// answers null.
			var noDevice = new CloudRegistrationImpl(m_Rest, new FakeSystemInfo { info = new Dictionary<string, string>() });
			noDevice.Start("app", "sig");
			noDevice.GetSourceId(ids.Add);
			Assert.Null(ids[2]);
			Assert.Single(m_Rest.requests);
		}
	}
}
