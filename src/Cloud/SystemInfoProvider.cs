namespace UnityEngine.Cloud {
    using System;
    using System.Collections.Generic;

    internal interface ISystemInfoProvider {
        Dictionary<string, string> Provide();
    }

    /// <summary>
    /// The device info sent with every registration request.
    /// </summary>
    internal class SystemInfoProvider : ISystemInfoProvider {
        private const float kMinTabletDiagonalInches = 7.0f;

        /// <summary>
        /// "device_unique_id" is left out when the engine gives no id.
        /// </summary>
        public Dictionary<string, string> Provide() {
            var result = new Dictionary<string, string>();
            var deviceId = SystemInfo.deviceUniqueIdentifier;
            if (!String.IsNullOrEmpty(deviceId)) {
                result["device_unique_id"] = deviceId;
            }
            return result;
        }

        /// <summary>
        /// A screen whose diagonal is 7 inches or more is a tablet. A dpi of 0 means the screen's own.
        /// </summary>
        public static FormFactor CalculateFormFactor(int dpi) {
            float screenDpi = dpi == 0 ? Screen.dpi : dpi;
            var diagonal = Math.Sqrt((double) Screen.width * Screen.width + (double) Screen.height * Screen.height) / screenDpi;
            return diagonal >= kMinTabletDiagonalInches ? FormFactor.Tablet : FormFactor.Phone;
        }
    }
}
