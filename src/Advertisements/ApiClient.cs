/*
 * Talks to the ads web service on behalf of one registered app. Each call first waits for the
 * cloud registration's source id and then sends a REST request built from a shared template. That
 * template carries the app id and signature as username and password.
 * DownloadInterstitialDescription turns the response into an
 * InterstitialDescriptionDownloadResult, and SendImpression posts display or click events without
 * reporting back.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements {
	internal class ApiClient : IApiClient {
		internal const string kApiV1MimeType = "application/json, application/vnd.unity3d-ads.v1";

		private readonly IRestProvider m_RestProvider;
		private readonly ICloudRegistration m_CloudRegistration;
		private readonly ILog m_Log;

		public ApiClient(IRestProvider restProvider, ICloudRegistration cloudRegistration, ILog log) {
			m_RestProvider = restProvider;
			m_CloudRegistration = cloudRegistration;
			m_Log = log;
		}

		public void DownloadInterstitialDescription(int attemptCount, Action<InterstitialDescriptionDownloadResult> resultCallback) {
			// GetSourceId answers through a callback; with no source id the caller gets null
			// rather than a result object.
			m_CloudRegistration.GetSourceId((id) => {
				if (String.IsNullOrEmpty(id)) {
					resultCallback(null);
					return;
				}

				var url = CloudRegistration.s_AppUrl + "/service/sources/" + id + "/interstitial";
				var headers = new Dictionary<string, string> { { "X-Unity-Ads-AttemptCount", attemptCount.ToString() } };
				var restParams = TemplateRestParams();
				restParams.url = url;
				restParams.resultCallback = (restResponse) => {
					// Retry stays allowed unless the server rules it out, so parse failures and a
					// missing body can be retried.
					var result = new InterstitialDescriptionDownloadResult { canRetry = true };
					try {
						// 401 means the app id or signature is unknown, so retrying cannot help.
						if (restResponse.statusCode == 401) {
							result.AddMessage("Unable to get interstitial description: unknown App ID or signature");
							result.canRetry = false;
						} else if (restResponse.statusCode == 203) {
							var json = JSON.From(restResponse.body.serialized);
							var detail = json.ToArray<JSON>("details")[0];
							var reason = detail.ToJSON("reason");
							m_Log.LogDebug("No Interstitials are available, full body: " + restResponse.body.serialized);
		                	result.AddMessage("No Interstitials are available: " + reason.fields["message"], UnityEngine.Cloud.Log.LogLevel.WARN);
							result.canRetry = false;
						} else if (restResponse.body != null) {
							result.interstitialDescription = new InterstitialDescription(restResponse.body);
						}							
					} catch (Exception exception) {
						if (restResponse != null && restResponse.body != null) {
		                	result.AddMessage("Unable to parse interstitial description: " + restResponse.body.serialized);
						} else {
							result.AddMessage("An interstitial description not provided");
						}

						m_Log.LogDebug(exception.ToString());
					}

					resultCallback(result);
				};
				// The template defaults to POST, so the download must switch to GET.
				restParams.verb = RestVerb.Get;
				restParams.customHeaders = headers;

				m_RestProvider.Provide().Execute(restParams);
			});
		}

		RestParams TemplateRestParams() {
			// Every request starts from this template, which sets the v1 accept type and the app
			// credentials.
			return new RestParams {
				verb = RestVerb.Post,
				acceptType = kApiV1MimeType,
				username = m_CloudRegistration.appId,
				password = m_CloudRegistration.appSignature
			};
		}

		public void SendImpression(InterstitialEventType interstitialEvent, string interstitialId) {
			m_CloudRegistration.GetSourceId(sourceId => {
				if (String.IsNullOrEmpty(sourceId)) {
					return;
				}

				// Clicked maps to "click"; every other event type posts an "impression".
				var eventType = interstitialEvent == InterstitialEventType.Clicked ? "click" : "impression";
				var url = CloudRegistration.s_AppUrl + "/service/interstitials/" + interstitialId + "/" + eventType;
				var body = new JSON();
				body["source_id"] = sourceId;
				var restParams = TemplateRestParams();
				restParams.url = url;
				restParams.verb = RestVerb.Post;
				restParams.body = body;
				m_RestProvider.Provide().Execute(restParams);
			});
		}
	}
}
