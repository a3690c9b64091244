// Plain stand-in of the mobile notification and native dialog types (UM_* notifications,
// MobileNativeMessage) for this project: the members that src calls. It answers as a service that
// is not there: no push id is had, local notifications are logged and never shown, and a native
// message is logged instead of shown.
using System;
using UnityEngine;

public class UM_PushRegistrationResult
{
    public bool IsSucceeded { get; }
    public string deviceId { get; }

    public UM_PushRegistrationResult(bool isSucceeded, string deviceId)
    {
        IsSucceeded = isSucceeded;
        this.deviceId = deviceId;
    }
}

public class UM_NotificationController
{
    public static event Action<UM_PushRegistrationResult> OnPushIdLoadResult;

    private int lastId;

    /// <summary>
    /// No push service: the result comes back on the main loop, failed, without a device id.
    /// </summary>
    public void RetrieveDevicePushId()
    {
        Debug.Log("Notifications stand-in: RetrieveDevicePushId (no push service)");
        EngineLoop.Post(() => OnPushIdLoadResult?.Invoke(new UM_PushRegistrationResult(false, null)));
    }

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        int id = ++lastId;
        Debug.Log("Notifications stand-in: ScheduleLocalNotification " + id + " in " + seconds + "s: " + title + " - " + message);
        return id;
    }

    public void CancelLocalNotification(int id)
    {
        Debug.Log("Notifications stand-in: CancelLocalNotification " + id);
    }

    public void CancelAllLocalNotifications()
    {
        Debug.Log("Notifications stand-in: CancelAllLocalNotifications");
    }
}

public class MobileNativeMessage
{
    public MobileNativeMessage(string title, string message)
    {
        Debug.Log("Native message stand-in: " + title + ": " + message);
    }
}
