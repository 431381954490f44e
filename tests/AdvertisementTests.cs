/*
 * xUnit tests that play the game against an AdServer on loopback and drive the engine by stepping
 * frames by hand. Game is a class fixture built once for all the tests: it starts the server,
 * points CloudRegistration at it, prefetches two ads and records the state right after. Ad, time
 * and screen state is static, so each test's constructor restores it and waits for two available
 * ads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AdService;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Cloud;
using Xunit;

namespace Advertisements.Tests {
	internal static class Frames {
		/// <summary>
		/// At the time limit this simply returns without failing, and the next assert shows what
		/// went wrong; the sleep gives the HTTP tasks time between frames.
		/// </summary>
		public static void StepUntil(Func<bool> done, double seconds = 10) {
			var clock = Stopwatch.StartNew();
			while (!done() && clock.Elapsed.TotalSeconds < seconds) {
				Engine.Step();
				System.Threading.Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Steps while a finished ad fades out, until its draw loop ends.
		/// </summary>
		public static void Fade() {
			// The condition never holds, so this always runs the full 0.4 seconds, at most 80
			// frames.
			StepUntil(() => false, 0.4);
		}
	}

	/// <summary>
	/// The game's part: the ad service stand-in on a free loopback port, a phone held landscape,
	/// prefetchCount set before Initialize, and the prefetch awaited.
	/// </summary>
	public class Game : IDisposable {
		/// <summary>
		/// The server names the source "source-" plus the app id, so app-1 gives source-app-1, and
		/// each event line ends with it.
		/// </summary>
		public const string kSourceId = "source_id=source-app-1";
		public readonly AdServer server;
		public readonly int prefetchCountAfterInitialize;
		public readonly int availableAfterPrefetch;
		public readonly string[] cachedAfterPrefetch;

		public Game() {
			// Port 0 makes the system pick a free loopback port; the listener is stopped again so
			// AdServer can bind it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			server = new AdServer(port, "app-1", "secret", Path.Combine(AppContext.BaseDirectory, "interstitials.json"));
			server.Start();
			CloudRegistration.s_StartUrl = CloudRegistration.s_AppUrl = "http://127.0.0.1:" + port;
			Landscape();

			Advertisement.prefetchCount = 2;
			Advertisement.Initialize("app-1", "secret");
			prefetchCountAfterInitialize = Advertisement.prefetchCount;
			Frames.StepUntil(() => Advertisement.availableCount == 2);
			availableAfterPrefetch = Advertisement.availableCount;
			cachedAfterPrefetch = CachedUrls();
		}

		/// <summary>
		/// 1280x720 at 320 dpi gives a diagonal of about 4.59 inches, under CalculateFormFactor's
		/// 7, so this screen counts as a phone.
		/// </summary>
		public static void Landscape() {
			Screen.width = 1280;
			Screen.height = 720;
			Screen.dpi = 320;
		}

		public static string[] CachedUrls() {
			var folder = Path.Combine(Application.temporaryCachePath, CacheFileStore.kCacheFolder);
			// Each cache file is named by its URL in Base64 with '/' written as '_', so undoing
			// both gives the URL back.
			return Directory.GetFiles(folder).Select(file =>
				Encoding.UTF8.GetString(Convert.FromBase64String(Path.GetFileNameWithoutExtension(file).Replace('_', '/')))).ToArray();
		}

		public void Dispose() {
			server.Stop();
		}
	}

	public class AdvertisementTests : IClassFixture<Game> {
		private readonly Game m_Game;

		public AdvertisementTests(Game game) {
			m_Game = game;
			Game.Landscape();
			// An earlier test may have shown ads or set prefetchCount to 0, so the count is reset
			// and the refill awaited.
			Advertisement.prefetchCount = 2;
			Frames.StepUntil(() => Advertisement.availableCount == 2);
		}

		[Fact]
		public void InitializePrefetchesTheAdsAndTheirImagesForThePhone() {
			Assert.Equal(2, m_Game.prefetchCountAfterInitialize);
			Assert.Equal(2, m_Game.availableAfterPrefetch);
			Assert.Equal(12, m_Game.cachedAfterPrefetch.Length);
			Assert.All(m_Game.cachedAfterPrefetch, url => Assert.Contains("/phone/", url));
		}

		[Fact]
		public void ClickedAdIsReportedOpenedAndReleased() {
			// No refill during the ad, so nothing puts the shown ad's images back.
			Advertisement.prefetchCount = 1;
			// A scale other than 1 shows that the ad restores the game's own value and not a
			// default.
			Time.timeScale = 0.5f;
			ShowResult? result = null;
			Advertisement.Show(new ShowOptions { resultCallback = r => result = r });
			Assert.Equal(0f, Time.timeScale);

			// This is the centre of the screen, (640, 360); the press lasts one frame, because
			// Engine.Step clears input at the end of it.
			Input.PressMouseButton(new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, 0));
			Frames.StepUntil(() => result != null);
			Assert.Equal(ShowResult.Clicked, result);
			Assert.Equal(0.5f, Time.timeScale);
			var id = Application.openedUrl.Substring(Application.openedUrl.LastIndexOf('/') + 1);
			Assert.Equal("https://example.com/" + id, Application.openedUrl);
			// Reports reach the server asynchronously, so the test waits for the click line first.
			Frames.StepUntil(() => m_Game.server.events.Contains("click " + id + " " + Game.kSourceId));
			Assert.Contains("impression " + id + " " + Game.kSourceId, m_Game.server.events);
			Assert.Contains("click " + id + " " + Game.kSourceId, m_Game.server.events);
			Assert.DoesNotContain(Game.CachedUrls(), url => url.Contains("/" + id + "/"));
			Time.timeScale = 1;
			Frames.Fade();
		}

		[Fact]
		public void BackKeyClosesTheAdWithoutAClick() {
			// Server events build up over the whole class, so only those after this count belong
			// to this ad.
			var before = m_Game.server.events.Length;
			ShowResult? result = null;
			Advertisement.Show(new ShowOptions { resultCallback = r => result = r });
			Input.PressKey(KeyCode.Escape);
			Frames.StepUntil(() => result != null);
			Assert.Equal(ShowResult.Closed, result);
			Assert.Equal(1f, Time.timeScale);
			Frames.StepUntil(() => m_Game.server.events.Length > before);
			Frames.Fade();
			var reported = m_Game.server.events.Skip(before).ToArray();
			Assert.Single(reported);
			Assert.StartsWith("impression ", reported[0]);
		}

		[Fact]
		public void ShowFailsWhileAnotherAdIsUpAndWithNoneAvailable() {
			// With prefetchCount 0 nothing is refilled, so only the two prefetched ads remain.
			Advertisement.prefetchCount = 0;
			var results = new List<ShowResult>();
			Advertisement.Show(new ShowOptions { resultCallback = results.Add });
			Advertisement.Show(new ShowOptions { resultCallback = results.Add });
			// The second Show, made while the first ad is still up, fails at once.
			Assert.Equal(new[] { ShowResult.Failed }, results);

			Action<int> closeWithBack = count => {
				Input.PressKey(KeyCode.Escape);
				Frames.StepUntil(() => results.Count == count);
				Frames.Fade();
			};
			closeWithBack(2);
			Advertisement.Show(new ShowOptions { resultCallback = results.Add });
			closeWithBack(3);
			// Both prefetched ads have been shown and none refilled, so the last Show fails at
			// once.
			Assert.Equal(0, Advertisement.availableCount);
			Advertisement.Show(new ShowOptions { resultCallback = results.Add });
			Assert.Equal(new[] { ShowResult.Failed, ShowResult.Closed, ShowResult.Closed, ShowResult.Failed }, results);
		}
	}
}
