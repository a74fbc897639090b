// Stands in for the Simple Android Notifications plug-in (Assets.SimpleAndroidNotifications):
// each notification the game schedules is recorded in Scheduled; Cancel and CancelAll remove
// them. (The plug-in's NotificationParams is the game's own copy, in src/, so the record here is
// a small type of its own.)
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
            public int Id;
            public TimeSpan Delay;
            public DateTime FireTime;
            public string Title;
            public string Message;
            public Color SmallIconColor;
            public NotificationIcon SmallIcon;
        }

        public static readonly List<Notification> Scheduled = new List<Notification>();
        static int lastId;

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell)
        {
            var notification = new Notification
            {
                Id = ++lastId,
                Delay = delay,
                FireTime = DateTime.Now + delay,
                Title = title,
                Message = message,
                SmallIconColor = smallIconColor,
                SmallIcon = smallIcon
            };
            Scheduled.Add(notification);
            return notification.Id;
        }

        public static void Cancel(int id)
        {
            Scheduled.RemoveAll(n => n.Id == id);
        }

        public static void CancelAll()
        {
            Scheduled.Clear();
        }
    }
}
