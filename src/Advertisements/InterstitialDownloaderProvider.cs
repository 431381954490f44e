/*
 * Factory that holds the shared API client, file downloader provider, playback environment, store
 * and log, and builds a new InterstitialDownloader for each request.
 */
namespace UnityEngine.Advertisements {
    using UnityEngine.Cloud;

    internal class InterstitialDownloaderProvider : IInterstitialDownloaderProvider {
        private readonly IApiClient m_ApiClient;
        private readonly IFileDownloaderProvider m_FileDownloaderProvider;
        private readonly ILog m_Log;
        private readonly PlaybackEnvironment m_PlaybackEnvironment;
        private readonly IFileStore m_Store;

        public InterstitialDownloaderProvider(
            IApiClient apiClient,
            IFileDownloaderProvider fileDownloaderProvider,
            PlaybackEnvironment playbackEnvironment,
            IFileStore store,
            ILog log
            ) {
            m_ApiClient = apiClient;
            m_FileDownloaderProvider = fileDownloaderProvider;
            m_PlaybackEnvironment = playbackEnvironment;
            m_Store = store;
            m_Log = log;
        }

        /// <summary>
        /// Only the attempt count changes from call to call. Every downloader shares the same
        /// store, so files cached by one downloader are found by the next.
        /// </summary>
        public IInterstitialDownloader Provide(int attemptCount) {
            return new InterstitialDownloader(m_ApiClient, m_FileDownloaderProvider, m_PlaybackEnvironment, m_Store,
                                              attemptCount, m_Log);
        }
    }
}
