/*
 * Declares a download of one URL that calls back with a WWWResponse, and a source of such
 * downloaders.
 */
namespace UnityEngine.Advertisements {
	using System;
	using UnityEngine.Cloud;

	internal interface IFileDownloader {
		void Start(string url, Action<WWWResponse> resultCallback);
	}

	internal interface IFileDownloaderProvider {
		IFileDownloader Provide();
	}
}
