// Stand-in for Simple Android Notifications: the pending notifications are kept in a list and printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Star }

    public enum NotificationExecuteMode { InexactAndAllowWhileIdle }

    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public string Ticker;
        public Color SmallIconColor;
        public NotificationIcon SmallIcon;
        public bool Repeat;
        public TimeSpan RepeatInterval;
        public NotificationExecuteMode ExecuteMode;
    }

    public static class NotificationManager
    {
        public static readonly List<NotificationParams> Pending = new List<NotificationParams>();

        public static void Cancel(int id)
        {
            Pending.RemoveAll(n => n.Id == id);
            Debug.Log($"[Notifications] Cancel {id}");
        }

        /// <summary>
        /// In this stub the notification is only added to Pending and logged, and nothing is ever
        /// shown, unlike the package, which schedules a real Android notification.
        /// </summary>
        public static void SendCustom(NotificationParams notificationParams)
        {
            Pending.Add(notificationParams);
            Debug.Log($"[Notifications] Send {notificationParams.Id} in {notificationParams.Delay}: {notificationParams.Title}: {notificationParams.Message}");
        }
    }
}
