/*
 * Shows one cached interstitial ad at a time through a static facade. Initialize must run first:
 * it builds the shared log, REST client, cloud registration, API client, a file store under
 * Application.temporaryCachePath and the interstitial provider. Show takes an interstitial from
 * that provider, picks a creative that fits the current playback environment and reports an
 * impression. It then optionally pauses the game and hands the creative to a CreativeDisplayer.
 * The displayer's callback undoes the pause, reports and opens clicks, informs the caller and
 * releases the interstitial's cached files.
 */
using System;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		/// <summary>
		/// Values set before Initialize() are held in s_PreInitializePrefetchCount and handed to
		/// the provider once it exists.
		/// </summary>
		static public int prefetchCount
		{
			get
			{
				if (s_InterstitialProvider == null)
				{
					return s_PreInitializePrefetchCount;
				}

				return s_InterstitialProvider.prefetchCount;
			}

			set
			{
				if (s_InterstitialProvider != null)
				{
					s_InterstitialProvider.prefetchCount = value;
				}
				else
				{
					s_PreInitializePrefetchCount = value;
				}
			}
		}

		/// <summary>
		/// Before Initialize there is no provider, so this reports 0.
		/// </summary>
		static public int availableCount
		{
			get
			{
				if (s_InterstitialProvider == null)
				{
					return 0;
				}

				return s_InterstitialProvider.availableCount;
			}
		}

		static public bool showing { get; private set; }

		static internal PlaybackEnvironment playbackEnvironment
		{
			get
			{
				return s_PlaybackEnvironment;
			}
			set
			{
				if (Application.isEditor)
				{
					s_PlaybackEnvironment = value;
				}
				else
				{
					s_Log.LogError("Ignoring request to set a playback environment when not running in the editor");
				}
			}
		}

		static public void Show()
		{
			Show(new ShowOptions());
		}

		static public void Show(ShowOptions options)
		{
			// The showing flag stops a second display from overlapping the first; the caller's
			// callback gets Failed at once.
			if (showing)
			{
				s_Log.LogError("Advertisement.Show() was called while an interstitial was already being shown");
				options.resultCallback(ShowResult.Failed);
				return;
			}

			if (s_InterstitialProvider.availableCount == 0)
			{
				s_Log.LogError("Advertisement.Show() was called while .availableCount was 0");
				options.resultCallback(ShowResult.Failed);
				return;
			}

			var interstitial = s_InterstitialProvider.Provide();
			if (interstitial != null)
			{
				CreativeDescription creative = null;
				// Every creative is checked, so the last compatible one wins; if none fits,
				// creative stays null and CreativeDisplayer reports Failed through the callback
				// below, which also clears showing.
				foreach (var candidateCreative in interstitial.creatives)
				{
					if (candidateCreative.IsCurrentlyCompatibleWith(s_PlaybackEnvironment))
					{
						creative = candidateCreative;
					}
				}

				s_Client.SendImpression(InterstitialEventType.Displayed, interstitial.id);
				// PauseGame and ResumeGame are both keyed on options.pause, so the saved time
				// scale is restored only when it was saved.
				if (options.pause)
				{
					PauseGame();
				}

				showing = true;
				// Runs when display ends. The game resumes and showing is cleared before the
				// caller's callback, so the caller can call Show again from inside it.
				var creativeDisplayer = new CreativeDisplayer(creative, s_Store, new TextureCreator(s_Log), (showResult) =>
				{
					if (options.pause)
					{
						ResumeGame();
					}

					showing = false;
					if (showResult == ShowResult.Clicked)
					{
						s_Client.SendImpression(InterstitialEventType.Clicked, interstitial.id);
						Application.OpenURL(interstitial.targetUrl);
					}

					options.resultCallback(showResult);

					// DeleteItem only lowers the store's count for each URL; a file is removed
					// when its count reaches zero.
					foreach (var url in interstitial.AllRequiredUrlsForFormFactor(s_PlaybackEnvironment.formFactor))
					{
						s_Store.DeleteItem(url);
					}
				}, s_Log);

				creativeDisplayer.Start();
			}
		}

		static public void Initialize(string appId, string appSignature)
		{
			// Initialize sets up its own CloudRegistration singleton, so it refuses to run once
			// registration has been started elsewhere.
			if (CloudRegistration.started)
			{
				throw new Exception("Cannot call Initialize() when you've already called CloudRegistration.Start()");
			}

			s_PlaybackEnvironment = PlaybackEnvironment.CreateDefault();
			s_Log = new Log();

			var restProvider = new RestProvider(s_Log);
			var cloudRegistration = CloudRegistration.SetupSingleton(restProvider);
			cloudRegistration.Start(appId, appSignature);

			s_Client = new ApiClient(restProvider, cloudRegistration, s_Log);
			s_Store = new CacheFileStore(Application.temporaryCachePath);

			var interstitialDownloaderProvider = new InterstitialDownloaderProvider(s_Client, new FileDownloaderProvider(new WWWCreator()), s_PlaybackEnvironment, s_Store, s_Log);
			s_InterstitialProvider = new InterstitialProvider(interstitialDownloaderProvider, s_Log);

			// Passes on any prefetchCount set before Initialize, or the default of 1.
			s_InterstitialProvider.prefetchCount = s_PreInitializePrefetchCount;
		}

		private static void PauseGame()
		{
			// Time.timeScale 0 stops game time; the old value is kept for ResumeGame.
			s_SavedTimeScale = Time.timeScale;
			Time.timeScale = 0.0f;
		}

		private static void ResumeGame()
		{
			Time.timeScale = s_SavedTimeScale;
		}

		private static ApiClient s_Client;
		private static PlaybackEnvironment s_PlaybackEnvironment;
		private static IFileStore s_Store;
		private static InterstitialProvider s_InterstitialProvider;
		private static ILog s_Log;
		private static float s_SavedTimeScale;
		private static int s_PreInitializePrefetchCount = 1;
	}
}
