// Stand-in for the GameAnalytics SDK for Unity (namespace GameAnalyticsSDK) as GAMetricsService
// calls it: design, progression, resource and Google Play business events, user fields, custom
// dimension 01 and the settings' build list. Nothing is sent: each call is recorded in
// GameAnalytics.Events and printed with Debug.Log.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public class GA_Setup
    {
        public enum GAGender { Undefined, Male, Female }
    }

    public class GA_Progression
    {
        public enum GAProgressionStatus { Undefined, GAProgressionStatusStart, GAProgressionStatusComplete, GAProgressionStatusFail }
    }

    public class GA_Resource
    {
        public enum GAResourceFlowType { Undefined, GAResourceFlowTypeSource, GAResourceFlowTypeSink }
    }

    public static class GameAnalytics
    {
        public class Settings
        {
            /// <summary>The build string sent with events, one entry per platform.</summary>
            public string[] Build = { "0.1" };
        }

        public static readonly Settings SettingsGA = new Settings();

        /// <summary>Every call so far, as the line printed for it (for tests).</summary>
        public static readonly List<string> Events = new List<string>();

        static void Record(string kind, params object[] fields)
        {
            List<string> parts = new List<string>();
            foreach (object f in fields)
                if (f != null) parts.Add(string.Format(CultureInfo.InvariantCulture, "{0}", f));
            string line = kind + " " + string.Join(" | ", parts);
            Events.Add(line);
            Debug.Log("GameAnalytics " + line);
        }

        public static void NewDesignEvent(string eventName) { Record("design", eventName); }

        public static void NewDesignEvent(string eventName, float eventValue) { Record("design", eventName, eventValue); }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, string progression02, string progression03 = null)
        {
            Record("progression", status, progression01, progression02, progression03);
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, string progression02, string progression03, int score)
        {
            Record("progression", status, progression01, progression02, progression03, "score " + score);
        }

        public static void NewResourceEvent(GA_Resource.GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Record("resource", flowType, currency, amount, itemType, itemId);
        }

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Record("business", currency, amount, itemType, itemId, cartType, receipt, signature);
        }

        public static void SetGender(GA_Setup.GAGender gender) { Record("gender", gender); }

        public static void SetBirthYear(int birthYear) { Record("birthYear", birthYear); }

        public static void SetCustomDimension01(string customDimension) { Record("customDimension01", customDimension); }
    }
}
