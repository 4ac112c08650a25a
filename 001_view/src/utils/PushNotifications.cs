using System;
using System.Collections.Generic;
using controls;
using UnityEngine;

namespace utils
{
    /// <summary>
    /// Push notifications (OneSignal): registers the device with the meta-game server, and hands the notifications
    /// the user opens to OnNotificationOpened (held until the menus are ready, see FlushBuffer).
    /// </summary>
    public static class PushNotifications
    {
        public static event Action<string, Dictionary<string, object>, bool> OnNotificationOpened;

        private static bool initialized;
        private static readonly List<Action> buffer = new List<Action>();

        public static void Init()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            // the push SDK gives the device's ids (MainUser.pushUid, pushToken) once registered; this platform has none
            Debug.Log("PushNotifications.Init");
        }

        /// <summary>A notification the user opened (or that came while the app was in focus).</summary>
        public static void NotificationOpened(string message, Dictionary<string, object> additionalData, bool isAppInFocus)
        {
            buffer.Add(() =>
            {
                if (OnNotificationOpened != null)
                {
                    OnNotificationOpened(message, additionalData ?? new Dictionary<string, object>(), isAppInFocus);
                }
            });
            if (OnNotificationOpened != null && AppManager.Instance != null && AppManager.Flow.IsInit)
            {
                FlushBuffer();
            }
        }

        public static void FlushBuffer()
        {
            var notifications = new List<Action>(buffer);
            buffer.Clear();
            notifications.ForEach(notification => notification());
        }
    }
}
