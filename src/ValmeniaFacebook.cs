/*
 * Defers Facebook SDK calls until FB.Init finishes. Each public method calls the SDK directly once
 * it is initialized; otherwise it queues a closure and starts initialization. The init callback
 * then runs the queued closures in order and clears the queue.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Facebook.Unity;

public static class ValmeniaFacebook {
	private static InitDelegate initCallback;
	private static UnityAction pendingAction;
	private static bool doingInit = false;
	private static List<UnityAction> waiting = new List<UnityAction> ();

	private static void init () {
		// The flag stops calls made before the callback from starting a second FB.Init.
		if (!doingInit) {
			doingInit = true;
			FB.Init (() => {
				doingInit = false;
				doWaiting ();
			});
		}
	}

	private static void doWaiting() {
		for (int i = 0; i < waiting.Count; i++) {
			waiting[i].Invoke();
		}
		waiting.Clear();
	}

	public static void ActivateApp () {
		if (FB.IsInitialized) {
			FB.ActivateApp();
		} else {
			waiting.Add(() =>{ FB.ActivateApp(); });
			init();
		}
	}

	public static void LogAppEvent(
		string logEvent,
		float? valueToSum = null,
		Dictionary<string, object> parameters = null) {
		if (FB.IsInitialized) {
			FB.LogAppEvent(logEvent, valueToSum, parameters);
		} else {
			waiting.Add(() =>{ FB.LogAppEvent(logEvent, valueToSum, parameters); });
			init();
		}
	}
}
