using System;
using controls;
using DG.Tweening;
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace services.flow
{
    /// <summary>
    /// The bar above the menus: coin balance (kept up to date from the user state) and the two tabs some screens use.
    /// </summary>
    public class TopUIBar : MonoBehaviour
    {
        private const float HIDDEN_Y = 250f;

        public Action<bool> onTabSelectionChange;
        public bool ignoreEnableAutoUpdate;
        public bool AutoUpdateCoins { get; set; } = true;

        private int shownCoins;
        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;
        private Transform coinIcon;
        private Transform gemIcon;
        private TMP_Text coinsText;
        private Button coinsButton;
        private Transform tabs;
        private Button leftTab;
        private Button rightTab;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
            coinIcon = transform.Find("Coins/Icon");
            gemIcon = transform.Find("Gems/Icon");
            coinsText = transform.Find("Coins/Text").GetComponent<TMP_Text>();
            coinsButton = transform.Find("Coins").GetComponent<Button>();
            tabs = transform.Find("Tabs");
            leftTab = tabs.Find("Left").GetComponent<Button>();
            rightTab = tabs.Find("Right").GetComponent<Button>();
            leftTab.onClick.AddListener(() => SelectTab(true));
            rightTab.onClick.AddListener(() => SelectTab(false));
            tabs.gameObject.SetActive(false);
        }

        private void Start()
        {
            MainUser.Instance.onUserStateUpdated += OnUserStateUpdated;
            UpdateInfo(false);
        }

        private void OnDestroy()
        {
            MainUser.Instance.onUserStateUpdated -= OnUserStateUpdated;
        }

        private void OnUserStateUpdated(UserState oldState, UserState newState)
        {
            if (AutoUpdateCoins)
            {
                UpdateInfo(true);
            }
        }

        public void UpdateInfo(bool animate)
        {
            var userState = MainUser.Instance.GetUserState();
            if (userState != null)
            {
                SetCoins(animate, userState.coinBalance);
            }
        }

        public void SetCoins(bool animate, int coins)
        {
            DOTween.Kill(coinsText);
            if (animate && coins != shownCoins)
            {
                DOTween.To(value => coinsText.text = Helpers.AddCommasToNumber((int)value), shownCoins, coins, 0.5f).SetTarget(coinsText);
            }
            else
            {
                coinsText.text = Helpers.AddCommasToNumber(coins);
            }
            shownCoins = coins;
        }

        public Transform GetCoinIconTransform()
        {
            return coinIcon;
        }

        public Transform GetGemIconTransform()
        {
            return gemIcon;
        }

        public void SetEnable(bool enable)
        {
            coinsButton.interactable = enable;
        }

        public void ToggleInteractivity(bool active)
        {
            canvasGroup.interactable = active;
        }

        public void Show()
        {
            DOTween.Kill(rectTransform);
            gameObject.SetActive(true);
            rectTransform.DOAnchorPosY(0, 0.3f);
        }

        public void Hide(bool animate, float delay = 0f)
        {
            DOTween.Kill(rectTransform);
            if (animate)
            {
                rectTransform.DOAnchorPosY(HIDDEN_Y, 0.3f).SetDelay(delay);
            }
            else
            {
                rectTransform.anchoredPosition = new Vector2(0, HIDDEN_Y);
            }
        }

        public void ToggleTabs(bool show)
        {
            tabs.gameObject.SetActive(show);
        }

        public void SetTabsText(string leftText, string rightText, bool leftSelected)
        {
            leftTab.GetComponentInChildren<TMP_Text>().text = leftText;
            rightTab.GetComponentInChildren<TMP_Text>().text = rightText;
            leftTab.interactable = !leftSelected;
            rightTab.interactable = leftSelected;
        }

        private void SelectTab(bool left)
        {
            leftTab.interactable = !left;
            rightTab.interactable = left;
            if (onTabSelectionChange != null)
            {
                onTabSelectionChange(left);
            }
        }

        public void DisableAutoUpdate()
        {
            AutoUpdateCoins = false;
        }

        public void EnableAutoUpdate()
        {
            if (ignoreEnableAutoUpdate)
            {
                return;
            }
            if (!AutoUpdateCoins)
            {
                AutoUpdateCoins = true;
                UpdateInfo(true);
            }
        }
    }
}
