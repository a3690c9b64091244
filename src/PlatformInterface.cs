/*
 * Connects the game to platform services: Facebook app events, Google Analytics for Android,
 * GameAnalytics, and local and push notifications. Awake starts analytics tracking. Start
 * subscribes to the push id result and to the dialog system's modality changes, and OnDestroy
 * drops the push subscription. Each Event method sends one game event to several analytics back
 * ends under matching names. The back key is polled every frame and routed to one of two events
 * depending on whether a modal dialog is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SA.Common.Pattern;
using SA.Analytics.Google;
using GameAnalyticsSDK;

public class PlatformInterface : MonoBehaviour {
	/// <summary>
	/// Last group sent to GameAnalytics as custom dimension 01 by setGroup.
	/// </summary>
	string group = "";
	
	/// <summary>
	/// Mirrors DialogSystem.modalityActive through onModalityChanged; Update uses it to pick which
	/// back button event fires.
	/// </summary>
	private bool mModalityActive = false;
	DialogSystem mDialogSystem;

	public delegate void OnBackButtonPress();
	public event OnBackButtonPress backButtonPress;
	
	public delegate void OnBackButtonPressForDialog();
	public event OnBackButtonPressForDialog backButtonPressOnDialog;

	// Use this for initialization
	private void Awake() {
		// Facebook activation and Google Analytics setup run in Awake, before any Start, so events
		// sent from other components' Start methods are tracked.
		ValmeniaFacebook.ActivateApp();
		Singleton<AndroidGoogleAnalytics>.Instance.StartTracking();
		Singleton<AndroidGoogleAnalytics>.Instance.SetTrackerID(GA_Settings.Instance.GetCurentProfile().TrackingID);
		Singleton<AndroidGoogleAnalytics>.Instance.EnableAdvertisingIdCollection(true);
	}

	private void OnApplicationPause(bool pauseStatus) {
		// Runs only when the app resumes (pauseStatus false), so Facebook sees each return to the
		// foreground as an activation.
		if (!pauseStatus) {
			ValmeniaFacebook.ActivateApp();
		}
	}
	
	private void Start() {
		
		UM_NotificationController.OnPushIdLoadResult += OnPushIdLoaded;
		
		mDialogSystem = DialogSystem.instance;
		if( mDialogSystem != null)
		{
			mDialogSystem.onModalityChanged += handleModality;
			// Copies the current state once, because onModalityChanged only reports later changes.
			mModalityActive = mDialogSystem.modalityActive;
		}
	}

	private void handleModality( bool active )
	{
		mModalityActive = active;
	}

	private void Update() {
		// On Android, Unity maps the hardware back button to KeyCode.Escape.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (mModalityActive) {
				if( backButtonPressOnDialog != null) backButtonPressOnDialog ();
			}
			else if ( backButtonPress != null ) {
				backButtonPress ();
			}
		}
	}

	private void OnDestroy() {
		UM_NotificationController.OnPushIdLoadResult -= OnPushIdLoaded;
	}
	
	public delegate void OnPushChannel( string channel );
	public event OnPushChannel onPushChannel;

	/// <summary>
	/// The push result shows a native message box and then raises onPushChannel, with the device id
	/// on success and null on failure.
	/// </summary>
	private void OnPushIdLoaded(UM_PushRegistrationResult res) {
		if(res.IsSucceeded) {
			new MobileNativeMessage("Succeeded", "Device Id: " + res.deviceId);
			if (onPushChannel != null)
				onPushChannel(res.deviceId);

		} else {
			new MobileNativeMessage("Failed", "No device id");
			if (onPushChannel != null)
				onPushChannel(null);
		}
	}
	
	public void RequestPushChannel() {
		Singleton<UM_NotificationController>.Instance.RetrieveDevicePushId();
	}

	/// <summary>
	/// Maps a caller's notification id to the id returned by the notification scheduler, so the
	/// notification can be cancelled by the caller's id.
	/// </summary>
	Dictionary<string, int> idTable = new Dictionary<string, int>();

	public void ScheduleNotification(string id, string titleLocKey, Dictionary<string, string> titleLocParams, string contentLocKey, Dictionary<string, string> contentLocParams, int secondsToNotification, string imagePath) {
		// Localizes the title and content through ValmeniaText, then schedules with the plain-text
		// overload.
		ScheduleNotification (id, ValmeniaText.LocalizeText (titleLocKey, titleLocParams), ValmeniaText.LocalizeText (contentLocKey, contentLocParams), secondsToNotification, imagePath);
	}

	public void ScheduleNotification(string id, string titleText, string contentText, int secondsToNotification, string imagePath) {

		// Scheduling again under the same id first cancels the earlier notification, so each id
		// has at most one pending notification.
		if(idTable.ContainsKey(id))
			removeNotification(id);

		idTable[id] = Singleton<UM_NotificationController>.Instance.ScheduleLocalNotification(titleText, contentText, secondsToNotification);
	}

	public void removeAllNotifications() {
		Singleton<UM_NotificationController>.Instance.CancelAllLocalNotifications();
	}

	public void removeNotification(string id) {
		// Ids never scheduled, or already removed, are ignored.
		if(idTable.ContainsKey(id)) {
			Singleton<UM_NotificationController>.Instance.CancelLocalNotification(idTable[id]);
			idTable.Remove(id);
		}
	}

	public void setGroup(string newGroup) {
		this.group = newGroup;
		GameAnalytics.SetCustomDimension01(group);
	}

	public void EventPurchaseRealMoney(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature){
		GameAnalytics.NewBusinessEventGooglePlay (currency, amount, itemType, itemId, cartType, receipt, signature);
		// Sent to Google Analytics as a transaction with zero tax and shipping and an empty
		// affiliation.
		Singleton<AndroidGoogleAnalytics>.Instance.CreateTransaction(itemId, String.Empty, amount, 0, 0, currency);
	}
	
	/// <summary>
	/// Either currency may be null to skip that side: a spend is a GameAnalytics Sink and a gain is
	/// a Source.
	/// </summary>
	public void EventPurchaseVirtualMoney(string usedCurrency, float usedAmount, string itemId, string gainedCurrency, float gainedAmount){
		if(usedCurrency != null){
			// Google Analytics event values are integers, so the amount is scaled by 100 and
			// truncated: 2.5 becomes 250.
			Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("shop", "purchase", itemId, (int)(usedAmount * 100));
			GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, usedCurrency, usedAmount, "purchase", itemId);
		}
		if(gainedCurrency != null){
			Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("shop", "purchase", itemId, (int)(gainedAmount * 100));
			GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, gainedCurrency, gainedAmount, "purchase", itemId);
		}
	}
	
	public void EventView(string name){
		GameAnalytics.NewDesignEvent ("view:" + name);
		Singleton<AndroidGoogleAnalytics>.Instance.SendView(name);
		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		parameters.Add ("fb_content_id", name);
		ValmeniaFacebook.LogAppEvent("fb_mobile_content_view", null, parameters);
	}
	
	public void Exception(string desc, bool isfatal = false){
		GameAnalytics.NewErrorEvent(isfatal ? GAErrorSeverity.Critical : GAErrorSeverity.Error, desc);
		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		parameters.Add ("description", desc);
		parameters.Add ("isfatal", isfatal);
		ValmeniaFacebook.LogAppEvent("Exception", null, parameters);
	}
	
	public void BackendTimeout(MessageSerializer message){
		// Elapsed time since the message was sent; the milliseconds are truncated to int for
		// Google Analytics and Facebook, while GameAnalytics gets the float.
		TimeSpan duration = DateTime.Now - message.SendStartTime;
		GameAnalytics.NewDesignEvent("backend:timeout:" + message.command, (float)duration.TotalMilliseconds);
		Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("backend", "timeout", message.command, (int)duration.TotalMilliseconds);
		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		parameters.Add ("duration", (int)duration.TotalMilliseconds);
		parameters.Add ("message", message.command);
		ValmeniaFacebook.LogAppEvent("backend_timeout", null, parameters);
	}
	
	public void BackendResponseTime(MessageSerializer message){
		TimeSpan duration = DateTime.Now - message.SendStartTime;
		GameAnalytics.NewDesignEvent("backend:responsetime:" + message.command, (float)duration.TotalMilliseconds);
		Singleton<AndroidGoogleAnalytics>.Instance.SendTiming("backend", (int)duration.TotalMilliseconds, "responsetime", message.command);
		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		parameters.Add ("duration", (int)duration.TotalMilliseconds);
		parameters.Add ("message", message.command);
		ValmeniaFacebook.LogAppEvent("backend_responsetime", null, parameters);
	}
	
	public void MatchResult(string result, int deckStrDiff){
		GameAnalytics.NewDesignEvent("match:result:" + result, (float)deckStrDiff);
		Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("match", "result", result, deckStrDiff);
		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		parameters.Add ("result", result);
		parameters.Add ("deckStrDiff", deckStrDiff);
		ValmeniaFacebook.LogAppEvent("match_result", null, parameters);
	}
	
	public void TutorialNormalEvent(string category, string action, string label, int value){
		// The event id ends in "value: " and the number goes in as the event value, not as part of
		// the string.
		GameAnalytics.NewDesignEvent("category: " + category + " action: " + action + " label: " + label + " value: ", (float)value);
		// Facebook event names are built as category_action, for example "tutorial_start".
		string eventName = category + "_" + action;

		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		parameters.Add ("label", label);
		parameters.Add ("value", value);
		ValmeniaFacebook.LogAppEvent(eventName, null, parameters);
		Singleton<AndroidGoogleAnalytics>.Instance.SendEvent(category, action, label, value);
	}
	
	public void TutorialTimingEvent(string category, string action, string label, float value){
		// Scaled by 1000 before sending, so 1.5 becomes 1500; SendTiming then gets the truncated
		// int.
		value *= 1000;
		GameAnalytics.NewDesignEvent("category: " + category + " action: " + action + " label: " + label + " value: ", value);
		string eventName = category + "_" + action;
		
		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		parameters.Add ("label", label);
		parameters.Add ("value", value);
		ValmeniaFacebook.LogAppEvent(eventName, null, parameters);
		Singleton<AndroidGoogleAnalytics>.Instance.SendTiming(category, (int)value, action, label);
	}
}
