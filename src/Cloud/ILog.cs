/*
 * Declares error, debug and warning logging of message strings.
 */
namespace UnityEngine.Cloud {
    internal interface ILog {
        void LogError(string message);
        void LogDebug(string logMessage);
        void LogWarning(string message);
    }
}
