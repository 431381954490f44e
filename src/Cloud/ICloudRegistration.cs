/*
 * Declares the app id and signature and an asynchronous lookup of the source id.
 */
namespace UnityEngine.Cloud {
    using System;

    internal interface ICloudRegistration {
        string appId { get; }
        string appSignature { get; }
        void GetSourceId(Action<string> resultCallback);
    }
}
