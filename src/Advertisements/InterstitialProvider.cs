/*
 * Keeps a queue of downloaded interstitial results filled up to prefetchCount, runs at most one
 * download at a time, and retries failures up to retryLimit. Finished downloads enter the queue
 * through the downloader callback. Provide drains the queue, logs each result's messages, and
 * returns the first description that has no error messages; each dequeue also triggers a refill.
 * Setting prefetchCount to a positive value starts the first download.
 */
namespace UnityEngine.Advertisements {
    using System.Collections.Generic;
    using UnityEngine.Cloud;

    internal class InterstitialProvider : IInterstitialProvider {
        private readonly Queue<InterstitialDescriptionDownloadResult> m_Available;
        private readonly IInterstitialDownloaderProvider m_DownloaderProvider;
        private readonly List<IInterstitialDownloader> m_Downloaders;
        private readonly ILog m_Log;
        /// <summary>
        /// Counts consecutive failed attempts; the next downloader gets this value plus one as its
        /// attempt count.
        /// </summary>
        private int m_FailureCount;
        private int m_PrefetchCount;

        public InterstitialProvider(IInterstitialDownloaderProvider downloaderProvider, ILog log) {
            retryLimit = 2;
            m_Available = new Queue<InterstitialDescriptionDownloadResult>();
            m_Downloaders = new List<IInterstitialDownloader>();
            m_DownloaderProvider = downloaderProvider;
            m_Log = log;
        }

        public int retryLimit { get; set; }

        public int prefetchCount {
            get { return m_PrefetchCount; }
            set {
                m_PrefetchCount = value;
                if (m_PrefetchCount > 0)
                    InitiateDownloadIfNeeded();
            }
        }

        public int availableCount {
            get { return m_Available.Count; }
        }

        public InterstitialDescription Provide() {
            InterstitialDescription result = null;
            // Stays true only if every dequeued result had error messages, which includes the case
            // where the queue was empty.
            bool reportedErrorBeforeNoAds = true;
            while (result == null && m_Available.Count > 0) {
                InterstitialDescriptionDownloadResult download = m_Available.Dequeue();
                // A refill starts as soon as a slot opens, before this result is inspected.
                InitiateDownloadIfNeeded();

                string errorMessages = download.GetMessages(Log.LogLevel.ERROR);
                if (!string.IsNullOrEmpty(errorMessages)) {
                    m_Log.LogError(errorMessages);
                }
                else {
                    reportedErrorBeforeNoAds = false;
                }

                string warningMessages = download.GetMessages(Log.LogLevel.WARN);
                if (!string.IsNullOrEmpty(warningMessages)) {
                    m_Log.LogWarning(warningMessages);
                }

                string debugMessages = download.GetMessages(Log.LogLevel.DEBUG);
                if (!string.IsNullOrEmpty(debugMessages)) {
                    m_Log.LogDebug(debugMessages);
                }

                // A result with no description or with any error message is skipped, not returned,
                // and the loop moves on to the next one.
                if (download.interstitialDescription != null && string.IsNullOrEmpty(errorMessages)) {
                    result = download.interstitialDescription;
                }
            }

            if (result == null && reportedErrorBeforeNoAds) {
                m_Log.LogError("Advertisement.Show() was called but all interstitials had errors.");
            }

            return result;
        }

        private void InitiateDownloadIfNeeded() {
            if (m_Downloaders.Count > 0)
                return; // One initiated download at a time.

            // Once failures pass the limit, no further download starts from here, because only a
            // download callback resets the count.
            if (m_FailureCount > retryLimit)
                return; // Too many failures.

            if (m_Available.Count + m_Downloaders.Count < m_PrefetchCount)
                InitiateDownload();
        }

        private void InitiateDownload() {
            // With the default limit of 2, a retryable failure runs attempts 1, 2 and 3. The third
            // raises the count to 3, which is above the limit, so that result is queued and the
            // count returns to 0.
            var downloader = m_DownloaderProvider.Provide(m_FailureCount + 1);
            m_Downloaders.Add(downloader);
            downloader.Download(result => {
                m_Downloaders.Remove(downloader);
                if (result != null) {
                    if (result.interstitialDescription != null &&
                        string.IsNullOrEmpty(result.GetMessages(Log.LogLevel.ERROR))) {
                        m_Available.Enqueue(result);
                        m_FailureCount = 0;
                    }
                    // Non-retryable or over-limit failures are queued so Provide can log their
                    // messages, and the failure count resets.
                    else if (!result.canRetry || ++m_FailureCount > retryLimit) {
                        m_Available.Enqueue(result);
                        m_FailureCount = 0;
                    }
                }
                else {
                    // A null result is never queued. After three in a row with the default limit,
                    // the count is 3 and downloading stops.
                    m_FailureCount++;
                }

                // Keeps fetching until the queued results plus the running download reach
                // prefetchCount.
                InitiateDownloadIfNeeded();
            });
        }
    }
}
