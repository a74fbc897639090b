// Stands in for the Simple Android Notifications plug-in (Assets.SimpleAndroidNotifications):
// each notification the game schedules is recorded in Scheduled; CancelAll removes them. (The
// plug-in's NotificationParams is the game's own copy, in src/, so the record here is a small type
// of its own.)
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        Bell
    }

    public static class NotificationManager
    {
        public sealed class Notification
        {
            public TimeSpan Delay;
            public DateTime FireTime;
            public string Title;
            public string Message;
        }

        public static readonly List<Notification> Scheduled = new List<Notification>();

        public static void SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell)
        {
            Scheduled.Add(new Notification
            {
                Delay = delay,
                FireTime = DateTime.Now + delay,
                Title = title,
                Message = message
            });
        }

        public static void CancelAll()
        {
            Scheduled.Clear();
        }
    }
}
