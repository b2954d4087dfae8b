using System;
using System.Collections.Generic;
using UnityEngine;
using Game;

/// <summary>
/// Device notifications: the local notices that tell the player when a structure's crafting is
/// done, registration for push notices, and web pages opened in the device's browser. A structure
/// has at most one notice scheduled; scheduling it again replaces it.
/// </summary>
public static class SOLVEDEXNotifications
{
    /// <summary>
    /// One local notice: which structure it belongs to, what is ready, and when it fires.
    /// </summary>
    public class SOLVEDEXNotificationInfo
    {
        public string id;
        public string message;
        public int delaySeconds;
        public DateTime fireTime;
    }

    private static Dictionary<string, SOLVEDEXNotificationInfo> scheduled = new Dictionary<string, SOLVEDEXNotificationInfo>();

    /// <summary>
    /// The notice for item becoming ready in structure after the given number of seconds.
    /// </summary>
    public static SOLVEDEXNotificationInfo getNotificationInfo(InventoryEntity item, RecipeStatic recipe, int seconds, Structure structure)
    {
        SOLVEDEXNotificationInfo info = new SOLVEDEXNotificationInfo();
        info.id = "craft_" + structure.getInstanceId();
        info.message = item.getStaticData().getName();
        info.delaySeconds = seconds;
        info.fireTime = DateTime.UtcNow.AddSeconds(seconds);
        return info;
    }

    public static void scheduleLocalNotification(SOLVEDEXNotificationInfo info)
    {
        scheduled[info.id] = info;
    }

    /// <summary>
    /// Cancels the structure's notice if it has not fired yet.
    /// </summary>
    public static void cancelFutureLocalNotification(SOLVEDEXNotificationInfo info)
    {
        SOLVEDEXNotificationInfo current;
        if (scheduled.TryGetValue(info.id, out current) && current.fireTime > DateTime.UtcNow)
        {
            scheduled.Remove(info.id);
        }
    }

    /// <summary>
    /// This device has no push service to register with, so only the local notices remain.
    /// </summary>
    public static void registerForNotifications()
    {
    }

    /// <summary>
    /// Also drops every scheduled notice, since none may reach the player any more.
    /// </summary>
    public static void unregisterForNotifications()
    {
        scheduled.Clear();
    }

    public static void showWebview(string url)
    {
        Application.OpenURL(url);
    }
}
