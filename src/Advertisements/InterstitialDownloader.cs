/*
 * Fetches an interstitial description through the API client, then makes sure that every file URL
 * it needs for the current form factor is in the file store before reporting the result. URLs
 * already stored are touched and counted at once. Each other URL gets its own downloader from the
 * provider, and each completion callback adds to the same count. The caller's callback fires when
 * the count reaches the number of URLs, so a description whose files failed still arrives,
 * carrying a message for each failure.
 */
namespace UnityEngine.Advertisements {
    using System;
    using System.Collections.Generic;
    using UnityEngine.Cloud;

    internal class InterstitialDownloader : IInterstitialDownloader {
        private readonly IApiClient m_ApiClient;
        private readonly int m_AttemptCount;
        /// <summary>
        /// Holds the downloaders still in flight; each one is removed when its callback runs.
        /// </summary>
        private readonly List<IFileDownloader> m_Downloaders;
        private readonly IFileDownloaderProvider m_FileDownloaderProvider;
        private readonly ILog m_Log;
        private readonly PlaybackEnvironment m_PlaybackEnvironment;
        private readonly IFileStore m_Store;

        public InterstitialDownloader(
            IApiClient apiClient,
            IFileDownloaderProvider fileDownloaderProvider,
            PlaybackEnvironment playbackEnvironment,
            IFileStore store,
            int attemptCount,
            ILog log
            ) {
            m_ApiClient = apiClient;
            m_FileDownloaderProvider = fileDownloaderProvider;
            m_PlaybackEnvironment = playbackEnvironment;
            m_Log = log;
            m_Store = store;
            m_AttemptCount = attemptCount;
            m_Downloaders = new List<IFileDownloader>();
        }

        public void Download(Action<InterstitialDescriptionDownloadResult> resultCallback) {
            // The attempt count goes to the API client unchanged; the description callback then
            // starts the file phase.
            m_ApiClient.DownloadInterstitialDescription(m_AttemptCount,
                result => OnDescriptionDownload(resultCallback, result));
        }

        private void OnDescriptionDownload(Action<InterstitialDescriptionDownloadResult> resultCallback,
                                           InterstitialDescriptionDownloadResult result) {
            // A missing result or description skips the file phase and is handed straight back,
            // even when it is null.
            if (result == null || result.interstitialDescription == null) {
                resultCallback(result);
                return;
            }

            var urls = result.interstitialDescription.AllRequiredUrlsForFormFactor(m_PlaybackEnvironment.formFactor);
            // The target URL is rewritten before any callback, so callers always see the
            // environment-adapted target URL.
            result.interstitialDescription.targetUrl =
                m_PlaybackEnvironment.AdaptTargetUrlToEnvironment(result.interstitialDescription.targetUrl);

            int urlCount = urls.Count;
            // With nothing to download, the description is dropped and marked not retryable, so
            // the caller gets an empty result that it will not retry.
            if (urlCount == 0) {
                m_Log.LogDebug("Ignoring interstitial description with no URLs: " + result.interstitialDescription.id);
                result.interstitialDescription = null;
                result.canRetry = false;
                resultCallback(result);
                return;
            }

            // Every callback below shares this count. For three URLs with one cached, the count
            // reaches 1 in the loop, and the result is sent when the second of the two downloads
            // finishes.
            int finishedCount = 0;
            foreach (var url in urls) {
                if (m_Store.HasItem(url)) {
                    // Used as method to update last file access.
                    m_Store.PutItem(url, m_Store.GetItem(url));
                    finishedCount++;
                    if (finishedCount == urlCount) {
                        resultCallback(result);
                    }
                } else {
                    var downloader = m_FileDownloaderProvider.Provide();
                    m_Downloaders.Add(downloader);
                    downloader.Start(url, response => {
                        var body = response == null ? null : response.body;
                        // Once every URL has been counted the result has already been sent, so any
                        // later callback is ignored.
                        if (finishedCount == urlCount) return;
                        m_Downloaders.Remove(downloader);

                        finishedCount++;
                        // A null response or body still counts as finished, but the file stays out
                        // of the store and a message is added to the result instead.
                        if (body == null) {
                            string info = response == null ? "No WWWResponse" : response.error;
                            result.AddMessage("Failed downloading interstitial because we couldn't download: " +
                                              url + ", Reason: " + info);
                        } else {
                            m_Store.PutItem(url, body);
                        }

                        if (finishedCount != urlCount) return;

                        resultCallback(result);
                    });
                }
            }
        }
    }
}
