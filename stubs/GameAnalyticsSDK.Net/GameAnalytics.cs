// Stand-in for GameAnalyticsSDK.Net (the GameAnalytics telemetry client): only the calls the app
// makes. Nothing is sent anywhere; the settings and the last event are kept in memory only.
using System.Collections.Generic;

namespace GameAnalyticsSDK.Net
{
    public enum EGAErrorSeverity
    {
        Warning,
        Error
    }

    public static class GameAnalytics
    {
        private static string _build;
        private static string _customDimension01;
        private static bool _manualSessionHandling;
        private static bool _infoLog;
        private static bool _initialized;
        private static bool _sessionStarted;
        private static string _lastEvent;

        public static void ConfigureBuild(string build)
        {
            _build = build;
        }

        public static void SetCustomDimension01(string dimension)
        {
            _customDimension01 = dimension;
        }

        public static void SetEnabledManualSessionHandling(bool enabled)
        {
            _manualSessionHandling = enabled;
        }

        public static void SetEnabledInfoLog(bool enabled)
        {
            _infoLog = enabled;
        }

        public static void Initialize(string gameKey, string secretKey)
        {
            _initialized = true;
        }

        public static void StartSession()
        {
            _sessionStarted = _initialized;
        }

        public static void EndSession()
        {
            _sessionStarted = false;
        }

        public static void OnQuit()
        {
            _sessionStarted = false;
        }

        public static void AddErrorEvent(EGAErrorSeverity severity, string message, IDictionary<string, object> fields = null, bool mergeFields = false)
        {
            _lastEvent = severity + ": " + message;
        }

        public static void AddDesignEvent(string eventId)
        {
            _lastEvent = "Design: " + eventId;
        }
    }
}
