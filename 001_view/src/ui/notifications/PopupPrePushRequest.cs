using controls;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace ui.notifications
{
    public static class PopupPrePushRequest
    {
        private const string ASKED_PREF = "PrePushRequestAsked";

        public static bool IsNeedToShowPopup(bool isUserAction)
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer || PlayerPrefs.GetInt(ASKED_PREF, 0) == 1)
            {
                return false;
            }
            return isUserAction || MainUser.IsFbConnected;
        }

        public static void Show()
        {
            PlayerPrefs.SetInt(ASKED_PREF, 1);
            GameObject popup = PrefabManager.InstantiatePrefab(PrefabTypes.UI.PopupPrePushRequest);
            popup.transform.SetParent(MainCameraController.Instance.CameraPopupsUI, false);
            popup.transform.Find("Content/AllowButton").GetComponent<Button>().onClick.AddListener(() =>
            {
                PushNotifications.Init();
                Object.Destroy(popup);
            });
            popup.transform.Find("Content/LaterButton").GetComponent<Button>().onClick.AddListener(() => Object.Destroy(popup));
        }
    }
}
