// Stand-in for the local-notification plug-in (the device's notification service): it keeps and
// prints each pending notice with its delay, and a repeating one's interval; cancelling removes it.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public enum NotificationExecuteMode { Inexact, Exact, ExactAndAllowWhileIdle }

    /// <summary>Pending notices by id: delay in seconds and message.</summary>
    internal static readonly Dictionary<int, KeyValuePair<long, string>> pending = new Dictionary<int, KeyValuePair<long, string>>();

    public static void SendNotification(int id, long delay, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon, NotificationExecuteMode executeMode)
    {
        pending[id] = new KeyValuePair<long, string>(delay, message);
        Engine.Print("Notification " + id + " in " + delay + "s: " + title + " - " + message);
    }

    public static void SendRepeatingNotification(int id, long delay, long timeout, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon)
    {
        pending[id] = new KeyValuePair<long, string>(delay, message);
        Engine.Print("Notification " + id + " in " + delay + "s, then every " + timeout + "s: " + title + " - " + message);
    }

    public static void CancelNotification(int id)
    {
        if (pending.Remove(id)) Engine.Print("Notification " + id + " cancelled");
    }
}
