/*
 * Shows a rate-the-app popup and counts its remaining appearances in PlayerPrefs. IsAbleToShow
 * reads that count. The rate button opens the store page, sets the count to 0 and closes the
 * popup, while the back button only decrements the count. Both buttons report a "show_rate_popup"
 * event with a rated flag when UI events are enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using services;
using controls;
using TMPro;
using network;

using Match3Engine;

namespace ui.screens
{
    public class PopupRateUs : PopupItem
    {
        private const string RATE_US_POPUPS_LEFT = "rate_us_popups_left";

        private const string IOS_URL = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
        private const string ANDROID_URL = "market://details?id=YOUR_PACKAGE_ID";

        private Button rateBtn;

        public PopupRateUs()
        {
        }

        public static bool IsAbleToShow
        {
            get
            {
                // With no stored key the popup is always allowed, since int.MaxValue is above 0.
                int numberOfAppearanceLeft = int.MaxValue;
                if (PlayerPrefs.HasKey(RATE_US_POPUPS_LEFT))
                {
                    numberOfAppearanceLeft = PlayerPrefs.GetInt(RATE_US_POPUPS_LEFT);
                }

                return (numberOfAppearanceLeft > 0);
            }
        }

        public static void Show()
        {
            AppManager.Flow.GoToPlace(AppPlace.PopupRateUs);
        }

        void Awake()
        {
            rateBtn = content.Find("ButtonRate").GetComponent<Button>();
            rateBtn.GetComponent<Button>().onClick.AddListener(RateClicked);
            buttonBack.GetComponent<Button>().onClick.AddListener(LaterClicked);
        }
        
        private void RateClicked()
        {
            Debug.Log("OnRateClicked");
            string url = string.Empty;
         
            // Every platform other than the iPhone player gets the Android store URL.
            url = Application.platform == RuntimePlatform.IPhonePlayer ? IOS_URL : ANDROID_URL;

            Debug.LogError(url);

            Application.OpenURL(url);

            // A stored 0 makes IsAbleToShow return false from then on.
            PlayerPrefs.SetInt(RATE_US_POPUPS_LEFT, 0);
            this.BackClicked();

            if (MainUser.Instance.ShouldSendUIEvents())
            {
                MetaGameServerManager.Instance.ReportEvent("show_rate_popup", new Dictionary<string, object>() { { "rated", true } });
            }
        }

        private void LaterClicked()
        {
            ReduceTimesLefts();

            if (MainUser.Instance.ShouldSendUIEvents())
            {
                MetaGameServerManager.Instance.ReportEvent("show_rate_popup", new Dictionary<string, object>() { { "rated", false } });
            }
        }

        private void ReduceTimesLefts()
        {
            // The default of 2 applies only before the first write: the first Later stores 1, so
            // the popup can still show, and the second stores 0, which hides it; further calls go
            // negative and it stays hidden.
            int numberOfAppearanceLeft = PlayerPrefs.GetInt(RATE_US_POPUPS_LEFT, 2);
            --numberOfAppearanceLeft;

            PlayerPrefs.SetInt(RATE_US_POPUPS_LEFT, numberOfAppearanceLeft);
        }
    }
}
