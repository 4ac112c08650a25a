using controls;
using UnityEngine;

namespace view.wheel
{
    public static class LocalNotificationsWrapper
    {
        private const string WHEEL_NOTIFICATION_TIME = "LocalNotification_WheelSpin";

        // Schedules the "free spin is ready" reminder for the end of the wheel's cooldown.
        public static void AfterWheelSpinComplete()
        {
            int nextSpinTime = MainUser.Instance.GetUserState().lastSpinTime + (int)(Configurations.general.wheelSpinCooldown * 3600);
            PlayerPrefs.SetInt(WHEEL_NOTIFICATION_TIME, nextSpinTime);
            Debug.Log("Local notification for the next free spin at " + nextSpinTime);
        }
    }
}
