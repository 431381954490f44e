/*
 * Declares a download that reports an InterstitialDescriptionDownloadResult, and a factory that
 * makes one per attempt count.
 */
namespace UnityEngine.Advertisements {
	using System;

	internal interface IInterstitialDownloader {
		void Download(Action<InterstitialDescriptionDownloadResult> resultCallback);
	}

	internal interface IInterstitialDownloaderProvider {
		IInterstitialDownloader Provide(int attemptCount);
	}
}
