/*
 * Declares the calls that fetch an interstitial description for an attempt count and report an
 * event for an interstitial id.
 */
namespace UnityEngine.Advertisements {
	using System;

	internal interface IApiClient {
		void DownloadInterstitialDescription(int attemptCount, Action<InterstitialDescriptionDownloadResult> resultCallback);
		void SendImpression(InterstitialEventType interstitialEvent, string interstitialId);
	}
}
