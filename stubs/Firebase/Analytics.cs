// Stand-in for the Firebase Analytics Unity SDK (namespace Firebase.Analytics): events are only
// written as log lines through UnityEngine.Host.Write.
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Name;
        internal readonly object Value;
        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { Name = parameterName; Value = parameterValue; }
    }

    public static class FirebaseAnalytics
    {
        /// <summary>
        /// Only logged: LogEvent keeps logging while collection is off, unlike the SDK, which then
        /// drops events.
        /// </summary>
        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            UnityEngine.Host.Write("[Firebase Analytics] collection enabled: " + enabled);
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            UnityEngine.Host.Write("[Firebase Analytics] " + name + " {" + string.Join(", ", parameters.Select(p => p.Name + "=" + p.Value)) + "}");
        }
    }
}
