/*
 * Static entry point to one shared CloudRegistrationImpl, which is created lazily on first use or
 * injected once through SetupSingleton. Environment variables can override both endpoint base
 * URLs.
 */
namespace UnityEngine.Cloud {
    using System;
    using UnityEngine.Cloud;

    internal static class CloudRegistration {
        private static CloudRegistrationImpl s_Implementation;

        internal static string s_StartUrl = Environment.GetEnvironmentVariable("CLOUD_START_URL") ?? "https://events.cloud-service.example";
        internal static string s_AppUrl = Environment.GetEnvironmentVariable("CLOUD_APP_URL") ?? "https://ads.cloud-service.example";

        private static CloudRegistrationImpl instance {
            get {
                return s_Implementation ??
                       (s_Implementation = new CloudRegistrationImpl(new RestProvider(new Log()),
                                                                     new SystemInfoProvider()));
            }
        }

        public static bool started {
            // Reads the field rather than the instance property, so checking started never creates
            // the implementation.
            get { return s_Implementation != null && s_Implementation.started; }
        }

        internal static void GetSourceId(Action<string> resultCallback) {
            instance.GetSourceId(resultCallback);
        }

        internal static void Start(string appId, string appSignature) {
            instance.Start(appId, appSignature);
        }

        internal static CloudRegistrationImpl SetupSingleton(RestProvider restProvider) {
            // Any earlier call to GetSourceId or Start has already created the instance, so
            // SetupSingleton must run before them or it throws.
            if (s_Implementation != null) {
                throw new Exception("Cannot call SetupSingleton when it already exists");
            }

            s_Implementation = new CloudRegistrationImpl(restProvider, new SystemInfoProvider());
            return s_Implementation;
        }
    }
}
