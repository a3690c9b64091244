// Plain stand-in of the GameAnalytics SDK (GameAnalyticsSDK) for this project: the members that src
// calls. It logs each event and sends nothing anywhere.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Source,
        Sink
    }

    public enum GAErrorSeverity
    {
        Error,
        Critical
    }

    public static class GameAnalytics
    {
        public static void SetCustomDimension01(string dimension)
        {
            Debug.Log("GameAnalytics stand-in: SetCustomDimension01 " + dimension);
        }

        /// <summary>
        /// The receipt and signature are ignored here; the real SDK sends them with the business
        /// event so the purchase can be validated.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Debug.Log("GameAnalytics stand-in: NewBusinessEventGooglePlay " + currency + " " + amount + " " + itemType + " " + itemId + " " + cartType);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log("GameAnalytics stand-in: NewResourceEvent " + flowType + " " + currency + " " + amount + " " + itemType + " " + itemId);
        }

        public static void NewDesignEvent(string eventName)
        {
            Debug.Log("GameAnalytics stand-in: NewDesignEvent " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Debug.Log("GameAnalytics stand-in: NewDesignEvent " + eventName + " " + eventValue);
        }

        public static void NewErrorEvent(GAErrorSeverity severity, string message)
        {
            Debug.Log("GameAnalytics stand-in: NewErrorEvent " + severity + " " + message);
        }
    }
}
