namespace UnityEngine.Cloud {
    using System;
    using System.Collections.Generic;

    internal enum RestVerb {
        Get,
        Post
    }

    internal class RestParams {
        public RestVerb verb { get; set; }
        public string url { get; set; }
        public string acceptType { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public JSON body { get; set; }
        public Dictionary<string, string> customHeaders { get; set; }
        public Action<RestResponse> resultCallback { get; set; }
    }

    internal class RestResponse {
        public int statusCode { get; set; }

        /// <summary>
        /// The reply's JSON; null when the reply has no body or one that is not JSON.
        /// </summary>
        public JSON body { get; set; }
    }
}
