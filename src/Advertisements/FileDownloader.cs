using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements {
	/// <summary>
	/// Each download gets an empty header set and a null second argument.
	/// </summary>
	internal class FileDownloader : IFileDownloader {
		private readonly IWWWCreator m_WwwCreator;

		public FileDownloader(IWWWCreator wwwCreator) {
			m_WwwCreator = wwwCreator;
		}

		public void Start (string url, Action<WWWResponse> resultCallback) {
			var headers = new Dictionary<string, string>();
			m_WwwCreator.Create(url, null, headers, resultCallback);
		}
	}

	/// <summary>
	/// Hands out a new downloader per call; all share one IWWWCreator.
	/// </summary>
	internal class FileDownloaderProvider : IFileDownloaderProvider {
		private readonly IWWWCreator m_WwwCreator;

		public FileDownloaderProvider (IWWWCreator wwwCreator) {
			m_WwwCreator = wwwCreator;
		}
		
		public IFileDownloader Provide () {
			return new FileDownloader(m_WwwCreator);
		}
	}
}
