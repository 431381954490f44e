namespace UnityEngine.Cloud {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal interface IWWWCreator {
        void Create(string url, byte[] postData, Dictionary<string, string> headers, Action<WWWResponse> resultCallback);
    }

    internal class WWWResponse {
        /// <summary>
        /// The reply's bytes; null when the request failed.
        /// </summary>
        public byte[] body { get; set; }
        public string error { get; set; }

        /// <summary>
        /// The HTTP status; 0 when no reply came.
        /// </summary>
        public int statusCode { get; set; }

        /// <summary>
        /// The reply's text whatever its status.
        /// </summary>
        public string text { get; set; }
    }

    /// <summary>
    /// Starts the engine's WWW (a GET when postData is null) and calls back once it is done.
    /// </summary>
    internal class WWWCreator : IWWWCreator {
        public void Create(string url, byte[] postData, Dictionary<string, string> headers, Action<WWWResponse> resultCallback) {
            CoroutineManager.StartCoroutine(WaitFor(new WWW(url, postData, headers), resultCallback));
        }

        private static IEnumerator WaitFor(WWW www, Action<WWWResponse> resultCallback) {
            yield return www;

            var response = new WWWResponse { error = www.error };
            string status;
            if (www.responseHeaders.TryGetValue("STATUS", out status)) {
                response.statusCode = int.Parse(status.Split(' ')[1]);
                response.text = www.text;
            }
            if (String.IsNullOrEmpty(www.error)) {
                response.body = www.bytes;
            }
            resultCallback(response);
        }
    }
}
