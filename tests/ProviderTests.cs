/*
 * Tests InterstitialProvider and InterstitialDownloader, with the test class standing in for the
 * downloader provider, API client and file downloader provider. Each downloader the provider
 * requests parks its callback in m_Pending, and Complete ends the single pending download with a
 * chosen result. File fetches are parked in m_Files by URL and answered by calling the stored
 * callback. m_Attempts records the attempt count of every downloader requested, which shows
 * retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Advertisements;
using UnityEngine.Cloud;
using Xunit;

namespace Advertisements.Tests {
	public class ProviderTests : IInterstitialDownloaderProvider, IApiClient, IFileDownloaderProvider {
		private readonly List<int> m_Attempts = new List<int>();
		private readonly List<Action<InterstitialDescriptionDownloadResult>> m_Pending = new List<Action<InterstitialDescriptionDownloadResult>>();
		private readonly Dictionary<string, Action<WWWResponse>> m_Files = new Dictionary<string, Action<WWWResponse>>();
		private readonly FakeLog m_Log = new FakeLog();
		private InterstitialDescriptionDownloadResult m_Description;

		/// <summary>
		/// Records the attempt number and returns a downloader that only queues its callback.
		/// </summary>
		IInterstitialDownloader IInterstitialDownloaderProvider.Provide(int attemptCount) {
			m_Attempts.Add(attemptCount);
			return new FakeDownloader(m_Pending);
		}

		/// <summary>
		/// Answers at once with m_Description, which the downloader test sets beforehand.
		/// </summary>
		void IApiClient.DownloadInterstitialDescription(int attemptCount, Action<InterstitialDescriptionDownloadResult> resultCallback) {
			resultCallback(m_Description);
		}

		void IApiClient.SendImpression(InterstitialEventType interstitialEvent, string interstitialId) {}

		IFileDownloader IFileDownloaderProvider.Provide() {
			return new FakeFileDownloader(m_Files);
		}

		/// <summary>
		/// Asserts exactly one download is in flight and clears it before calling back, because the
		/// callback may start the next download.
		/// </summary>
		private void Complete(InterstitialDescriptionDownloadResult result) {
			Assert.Single(m_Pending);
			var callback = m_Pending[0];
			m_Pending.Clear();
			callback(result);
		}

		/// <summary>
		/// Builds a result with an optional description id and at most one error message.
		/// </summary>
		private static InterstitialDescriptionDownloadResult Result(string id, string error, bool canRetry) {
			var result = new InterstitialDescriptionDownloadResult { canRetry = canRetry };
			if (id != null) {
				result.interstitialDescription = new InterstitialDescription { id = id };
			}
			if (error != null) {
				result.AddMessage(error);
			}
			return result;
		}

		[Fact]
		public void ProviderRetriesOneDownloadAtATimeThenQueuesTheFailure() {
			var provider = new InterstitialProvider(this, m_Log);
			provider.prefetchCount = 2;
			// Set again while a download runs, it starts no second one.
			provider.prefetchCount = 2;
			for (int i = 0; i < 3; i++) {
				// Three retryable failures give attempts 1, 2 and 3. The failure is then queued,
				// and a new download starts at attempt 1 to fill the second slot.
				Complete(Result(null, "down", true));
			}
			Assert.Equal(new[] { 1, 2, 3, 1 }, m_Attempts);
			// The queued failure counts as available. Provide returns null for it and logs its
			// message.
			Assert.Equal(1, provider.availableCount);

			Assert.Null(provider.Provide());
			Assert.Contains(m_Log.errors, error => error.Contains("down"));
		}

		[Fact]
		public void ProviderQueuesFinalFailuresNeverNullsAndSkipsErrors() {
			var provider = new InterstitialProvider(this, m_Log);
			provider.prefetchCount = 3;
			// A null result adds nothing and is retried as attempt 2. The non-retryable failure
			// that follows is queued, and the next download restarts at attempt 1.
			Complete(null);
			Assert.Equal(0, provider.availableCount);
			Complete(Result("broken", "refused", false));
			Assert.Equal(1, provider.availableCount);
			Complete(Result("good", null, true));
			Assert.Equal(new[] { 1, 2, 1, 1 }, m_Attempts);
			Complete(Result("again", null, false));
			// Three entries now meet the prefetch count of 3, so no fourth download starts.
			Assert.Equal(3, provider.availableCount);

			// Provide skips the queued failure, logging its error, and returns the first good
			// description.
			Assert.Equal("good", provider.Provide().id);
			Assert.Contains(m_Log.errors, error => error.Contains("refused"));
		}

		private static string Image(string formFactor, string name) {
			return "{\"offset\":{\"x\":0,\"y\":0},\"scale\":1,\"url\":\"http://h/" + formFactor + "/" + name + ".png\"}";
		}

		internal static string Creative(string formFactor, string orientation) {
			return "{\"orientation\":\"" + orientation + "\",\"display_class\":\"" + formFactor + "\",\"base\":" + Image(formFactor, "base") +
				",\"frame\":" + Image(formFactor, "frame") + ",\"close\":" + Image(formFactor, "close") + "}";
		}

		internal static string Interstitial(params string[] creatives) {
			return "{\"interstitial_id\":\"ad-1\",\"target_url\":\"market://details?id=x\",\"creatives\":[" + string.Join(",", creatives) + "]}";
		}

		[Fact]
		public void DownloaderFetchesWhatIsNotCachedAndRecordsFailedFiles() {
			var store = new MemoryStore();
			// The phone base image is already cached, so only the phone frame and close should be
			// fetched, and no tablet image.
			store.PutItem("http://h/phone/base.png", new byte[] { 1 });
			m_Description = Result(null, null, true);
			m_Description.interstitialDescription = new InterstitialDescription(JSON.From(Interstitial(Creative("phone", "portrait"), Creative("tablet", "portrait"))));
			var results = new List<InterstitialDescriptionDownloadResult>();
			var environment = new PlaybackEnvironment(FormFactor.Phone, false, true);
			new InterstitialDownloader(this, this, environment, store, 1, m_Log).Download(results.Add);

			Assert.Equal(new[] { "http://h/phone/frame.png", "http://h/phone/close.png" }, m_Files.Keys);
			// After one file completes there is still no result, since the downloader waits for
			// every file.
			m_Files["http://h/phone/frame.png"](new WWWResponse { body = new byte[] { 2 } });
			Assert.Empty(results);
			// The failing last file ends the download with an error naming its URL and reason. The
			// successful file is still stored.
			m_Files["http://h/phone/close.png"](new WWWResponse { error = "404 Not Found" });

			Assert.Single(results);
			Assert.Contains("http://h/phone/close.png, Reason: 404 Not Found", results[0].GetMessages(Log.LogLevel.ERROR));
			Assert.Equal(new byte[] { 2 }, store.GetItem("http://h/phone/frame.png"));
			// The target URL comes back rewritten because the environment was built with true as
			// its third argument.
			Assert.Equal("https://play.google.com/store/apps/details?id=x", results[0].interstitialDescription.targetUrl);

			// A description with only a tablet creative gives a phone environment nothing to show,
			// so the result has no description and no retry.
			m_Description.interstitialDescription = new InterstitialDescription(JSON.From(Interstitial(Creative("tablet", "portrait"))));
			new InterstitialDownloader(this, this, environment, store, 1, m_Log).Download(results.Add);
			Assert.Null(results[1].interstitialDescription);
			Assert.False(results[1].canRetry);
		}

		private class FakeDownloader : IInterstitialDownloader {
			private readonly List<Action<InterstitialDescriptionDownloadResult>> m_Pending;

			public FakeDownloader(List<Action<InterstitialDescriptionDownloadResult>> pending) {
				m_Pending = pending;
			}

			public void Download(Action<InterstitialDescriptionDownloadResult> resultCallback) {
				m_Pending.Add(resultCallback);
			}
		}

		/// <summary>
		/// Parks each callback under its URL. Dictionary.Add throws on a repeated URL, so fetching
		/// one file twice fails the test.
		/// </summary>
		private class FakeFileDownloader : IFileDownloader {
			private readonly Dictionary<string, Action<WWWResponse>> m_Files;

			public FakeFileDownloader(Dictionary<string, Action<WWWResponse>> files) {
				m_Files = files;
			}

			public void Start(string url, Action<WWWResponse> resultCallback) {
				m_Files.Add(url, resultCallback);
			}
		}
	}
}
