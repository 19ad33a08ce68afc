// Stand-in for UnityEngine.Analytics (Unity Analytics): each call is recorded in Analytics.events and printed with
// Debug.Log; nothing is sent anywhere.
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine.Analytics
{
    public enum Gender { Male = 0, Female = 1, Unknown = 2 }

    public enum AnalyticsResult { Ok = 0, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        /// <summary>Stand-in only: every event recorded so far, one line each, e.g. "CustomEvent LevelStart level=L_0007".</summary>
        public static readonly List<string> events = new List<string>();

        /// <summary>
        /// Always Ok and nothing sent here, unlike Unity, which posts to its service and can return
        /// the other results.
        /// </summary>
        static AnalyticsResult Record(string line)
        {
            events.Add(line);
            Debug.Log("[Analytics] " + line);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = eventData == null ? "" : string.Join(" ", eventData.Select(kv => kv.Key + "=" + kv.Value));
            return Record(("CustomEvent " + customEventName + " " + data).TrimEnd());
        }
        public static AnalyticsResult SetUserId(string userId) { return Record("SetUserId " + userId); }
        public static AnalyticsResult SetUserGender(Gender gender) { return Record("SetUserGender " + gender); }
        public static AnalyticsResult SetUserBirthYear(int birthYear) { return Record("SetUserBirthYear " + birthYear); }
        /// <summary>
        /// Receipt and signature are ignored here; Unity sends them along.
        /// </summary>
        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            return Record("Transaction " + productId + " " + amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + currency);
        }
    }
}
