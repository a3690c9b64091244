// Plain stand-in of the Facebook SDK (Facebook.Unity) for this project: the members that src
// calls. It answers as a service that is not there: Init reports back at once but the SDK never
// becomes initialized, nobody is logged in, and events are logged here and sent nowhere.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        public static bool IsInitialized => false;

        public static void Init(InitDelegate onInitComplete)
        {
            Debug.Log("Facebook stand-in: Init (no service, stays uninitialized)");
            if (onInitComplete != null)
                onInitComplete();
        }

        public static void ActivateApp()
        {
            Debug.Log("Facebook stand-in: ActivateApp");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string text = "Facebook stand-in: LogAppEvent " + logEvent;
            if (valueToSum.HasValue)
                text += " " + valueToSum.Value;
            if (parameters != null)
                foreach (KeyValuePair<string, object> parameter in parameters)
                    text += " " + parameter.Key + "=" + parameter.Value;
            Debug.Log(text);
        }
    }
}
