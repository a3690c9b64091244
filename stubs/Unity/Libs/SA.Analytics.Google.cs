// Plain stand-in of the SA.Analytics.Google library (Google Analytics on Android) for this project:
// the members that src calls. It logs each call and sends nothing anywhere; the settings hold an
// empty tracking id.
using UnityEngine;

namespace SA.Analytics.Google
{
    public class AndroidGoogleAnalytics
    {
        public void StartTracking()
        {
            Debug.Log("Google Analytics stand-in: StartTracking");
        }

        public void SetTrackerID(string trackingID)
        {
            Debug.Log("Google Analytics stand-in: SetTrackerID " + trackingID);
        }

        public void EnableAdvertisingIdCollection(bool mode)
        {
            Debug.Log("Google Analytics stand-in: EnableAdvertisingIdCollection " + mode);
        }

        /// <summary>
        /// Affiliation, tax and shipping are dropped here, not even logged; the real tracker sends
        /// every one of these fields with the transaction hit.
        /// </summary>
        public void CreateTransaction(string transactionId, string affiliation, float revenue, float tax, float shipping, string currencyCode)
        {
            Debug.Log("Google Analytics stand-in: CreateTransaction " + transactionId + " " + revenue + " " + currencyCode);
        }

        public void SendEvent(string category, string action, string label, int value)
        {
            Debug.Log("Google Analytics stand-in: SendEvent " + category + " " + action + " " + label + " " + value);
        }

        public void SendView(string screenName)
        {
            Debug.Log("Google Analytics stand-in: SendView " + screenName);
        }

        public void SendTiming(string category, int intervalMilliseconds, string name, string label)
        {
            Debug.Log("Google Analytics stand-in: SendTiming " + category + " " + intervalMilliseconds + " " + name + " " + label);
        }
    }

    public class GA_Profile
    {
        public string TrackingID = string.Empty;
    }

    public class GA_Settings
    {
        public static GA_Settings Instance { get; } = new GA_Settings();

        private readonly GA_Profile profile = new GA_Profile();

        public GA_Profile GetCurentProfile()
        {
            return profile;
        }
    }
}
