/*
 * Registers the app with the cloud service and fetches its source id. Both post the device's
 * system info as JSON, with the app id and signature as credentials. Start retries only when no
 * response comes back and sets started from the status code, while GetSourceId caches the first id
 * it receives. Both skip the request when the system info has no device unique id.
 */
namespace UnityEngine.Cloud {
    using System;

    internal class CloudRegistrationImpl : ICloudRegistration {
        internal const string kApiV2MimeType = "application/json, application/vnd.unity3d-ads.v2";
        internal const string kApiV21MimeType = "application/json, application/vnd.unity3d-ads.v2-1";
        private readonly IRestProvider m_RestProvider;
        private readonly int m_RetryLimit;
        private readonly ISystemInfoProvider m_SystemInfoProvider;
        private int m_FailureCount;
        private string m_SourceId;

        public CloudRegistrationImpl(IRestProvider restProvider, ISystemInfoProvider systemInfoProvider) {
            m_RestProvider = restProvider;
            m_SystemInfoProvider = systemInfoProvider;
            m_RetryLimit = 2;
        }

        public bool started { get; private set; }

        public string appId { get; internal set; }

        public string appSignature { get; internal set; }

        public void Start(string appId, string appSignature) {
            // After one success every later call does nothing; a non-200 response leaves started
            // false and does not retry.
            if (started)
                return;
            this.appId = appId;
            this.appSignature = appSignature;

            var body = JSONForSystemInfo();
            if (body == null) {
                return;
            }

            m_RestProvider.Provide().Execute(new RestParams {
                verb = RestVerb.Post,
                url = CloudRegistration.s_StartUrl + "/service/start",
                acceptType = kApiV21MimeType,
                body = body,
                username = appId,
                password = appSignature,
                resultCallback = response => {
                    if (response != null) {
                        started = response.statusCode == 200;
                    }
                    else {
                        // The count is never reset, so with a limit of 2 the instance retries at
                        // most twice over its lifetime.
                        m_FailureCount++;
                        if (m_FailureCount <= m_RetryLimit)
                            Start(appId, appSignature);
                    }
                }
            });
        }

        public void GetSourceId(Action<string> resultCallback) {
            // A cached id is returned at once; a null cache means no id has been received yet.
            if (m_SourceId != null) {
                resultCallback(m_SourceId);
                return;
            }

            var body = JSONForSystemInfo();
            if (body == null) {
                resultCallback(null);
                return;
            }

            var rest = m_RestProvider.Provide();
            // Uses the credentials stored by Start, which are null if Start has not run yet.
            rest.Execute(new RestParams {
                verb = RestVerb.Post,
                url = CloudRegistration.s_AppUrl + "/service/configuration",
                acceptType = kApiV21MimeType,
                body = body,
                username = appId,
                password = appSignature,
                resultCallback = restResponse => {
                    object sourceIdOut;
                    if (restResponse != null && restResponse.body.TryGetValue("source_id", out sourceIdOut)) {
                        // The value must be a string or the cast throws. Without the key, the
                        // callback gets the cached value, which is still null at this point.
                        m_SourceId = (string) sourceIdOut;
                    }
                    resultCallback(m_SourceId);
                }
            });
        }

        private JSON JSONForSystemInfo() {
            var systemInfoSupplements = m_SystemInfoProvider.Provide();
            if (!systemInfoSupplements.ContainsKey("device_unique_id")) {
                // The device cannot be identified, we don't want to make up an id which would then be 
                // unique to a CloudRegistration instance.
                return null;
            }

            var json = new JSON();
            // Every supplement is copied as is, so the body carries the device id along with all
            // other system info.
            foreach (var supplement in systemInfoSupplements) {
                json[supplement.Key] = supplement.Value;
            }
            return json;
        }
    }
}
