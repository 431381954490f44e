/*
 * Sends REST requests through an IWWWCreator. RestProvider hands out a new Rest on each call,
 * built on a new WWWCreator and the shared log. Rest.Execute merges the headers and encodes the
 * body, and the creator's callback then turns the raw WWWResponse into a RestResponse whose body
 * JSON.From has parsed.
 */
namespace UnityEngine.Cloud {
    using System;
    using System.Collections.Generic;
    using System.Text;

    internal interface IRestProvider {
        IRest Provide();
    }

    internal interface IRest {
        void Execute(RestParams restParams);
    }

    internal class RestProvider : IRestProvider {
        private readonly ILog m_Log;

        public RestProvider(ILog log) {
            m_Log = log;
        }

        public IRest Provide() {
            return new Rest(new WWWCreator(), m_Log);
        }
    }

    /// <summary>
    /// Sends one request with Basic authorization; Post sends the body as application/json. The
    /// callback gets the reply whatever its status, and null only when no reply came.
    /// </summary>
    internal class Rest : IRest {
        private readonly IWWWCreator m_WwwCreator;
        private readonly ILog m_Log;

        public Rest(IWWWCreator wwwCreator, ILog log) {
            m_WwwCreator = wwwCreator;
            m_Log = log;
        }

        public void Execute(RestParams restParams) {
            // Username and password are joined with a colon and Base64-encoded; a null one adds
            // nothing to the string.
            var credentials = Encoding.UTF8.GetBytes(restParams.username + ":" + restParams.password);
            var headers = new Dictionary<string, string> {
                { "Accept", restParams.acceptType },
                { "Authorization", "Basic " + Convert.ToBase64String(credentials) }
            };
            if (restParams.customHeaders != null) {
                // Custom headers are applied after Accept and Authorization, so they can replace
                // either one.
                foreach (var header in restParams.customHeaders) {
                    headers[header.Key] = header.Value;
                }
            }

            byte[] postData = null;
            if (restParams.verb == RestVerb.Post) {
                // This is set after the custom headers, so a Post always sends this Content-Type.
                headers["Content-Type"] = "application/json";
                postData = Encoding.UTF8.GetBytes(restParams.body == null ? "{}" : restParams.body.serialized);
            }

            m_WwwCreator.Create(restParams.url, postData, headers, response => {
                // Without a callback the request is still sent and the reply is dropped.
                if (restParams.resultCallback == null) {
                    return;
                }

                if (response.statusCode == 0) {
                    m_Log.LogDebug("No reply from " + restParams.url + ": " + response.error);
                    restParams.resultCallback(null);
                    return;
                }

                JSON body = null;
                try {
                    // Empty text or a failed parse leaves body null but keeps the status, so an
                    // error status still reaches the caller.
                    if (!String.IsNullOrEmpty(response.text)) {
                        body = JSON.From(response.text);
                    }
                } catch (Exception) {
                    m_Log.LogDebug("Reply from " + restParams.url + " is not JSON: " + response.text);
                }
                restParams.resultCallback(new RestResponse { statusCode = response.statusCode, body = body });
            });
        }
    }
}
