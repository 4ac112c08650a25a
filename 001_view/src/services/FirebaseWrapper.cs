using UnityEngine;

namespace services
{
    /// <summary>Analytics events (Firebase Analytics); without the analytics SDK they go to the log.</summary>
    public static class FirebaseWrapper
    {
        public static void LogEvent(string eventName)
        {
            Debug.LogFormat("Analytics event: {0}", eventName);
        }

        public static void LogEvent(string eventName, string parameterName, string parameterValue)
        {
            Debug.LogFormat("Analytics event: {0} {1}={2}", eventName, parameterName, parameterValue);
        }

        public static void LogEvent(string eventName, string parameterName, int parameterValue)
        {
            Debug.LogFormat("Analytics event: {0} {1}={2}", eventName, parameterName, parameterValue);
        }
    }
}
