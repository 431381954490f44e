/*
 * Sends errors and warnings to Unity's Debug log, while debug messages go through
 * Console.WriteLine instead.
 */
namespace UnityEngine.Cloud {
    using System;

    internal class Log : ILog {
        /// <summary>
        /// Severity rises with the value, from DEBUG at 0 to ERROR at 2.
        /// </summary>
        public enum LogLevel {
            DEBUG = 0,
            WARN = 1,
            ERROR = 2,
        }

        public Log() {}

        public void LogError(string message) {
            UnityEngine.Debug.LogError(message);
        }

        public void LogDebug(string logMessage) {
            Console.WriteLine(logMessage);
        }

        public void LogWarning(string message) {
            UnityEngine.Debug.LogWarning(message);
        }
    }
}
