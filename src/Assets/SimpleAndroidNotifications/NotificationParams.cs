/*
 * Holds the settings for one Android notification: its id, delay before showing, texts, small and
 * large icons, and whether it plays sound, vibrates or lights up.
 */
using System;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public class NotificationParams
    {
        public int Id;

        /// <summary>
        /// Time before notification will be shown.
        /// </summary>
        public TimeSpan Delay;

        public string Title;

        public string Message;

        public string Ticker;

        public NotificationIcon SmallIcon;
        public Color SmallIconColor;
        public string LargeIcon;
        /// <summary>
        /// Sound, vibration and light are on unless a caller turns them off.
        /// </summary>
        public bool Sound = true;
        public bool Vibrate = true;
        public bool Light = true;
    }
}
