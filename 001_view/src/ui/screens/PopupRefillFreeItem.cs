using System;
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace ui.screens
{
    public abstract class PopupRefillFreeItem : PopupItem
    {
        public Action onBuy;

        protected Transform itemPosition;
        protected int price;

        private Button buyButton;
        private TMP_Text priceText;
        private TMP_Text timeText;
        private Countdown countdown;
        private int readyTime;
        private int cooldown;
        private int coinPrice;
        private int minCoinPrice;

        protected virtual void Awake()
        {
            itemPosition = content.Find("ItemPosition");
            timeText = content.Find("TimeText").GetComponent<TMP_Text>();
            buyButton = content.Find("BuyButton").GetComponent<Button>();
            priceText = buyButton.transform.Find("Text").GetComponent<TMP_Text>();
            buyButton.onClick.AddListener(Buy);

            countdown = GetComponent<Countdown>();
            countdown.onCountdownUpdate += OnCountdownUpdate;
            countdown.onCountdownComplete += BackClicked;
        }

        protected void Init(int readyTime, int cooldown, int coinPrice, int minCoinPrice)
        {
            this.readyTime = readyTime;
            this.cooldown = cooldown;
            this.coinPrice = coinPrice;
            this.minCoinPrice = minCoinPrice;
            UpdatePrice();
            countdown.StartCountdown(readyTime, true);
        }

        private void OnCountdownUpdate(int time, string text)
        {
            timeText.text = text;
            UpdatePrice();
        }

        private void UpdatePrice()
        {
            int timeLeft = readyTime - network.MetaGameServerManager.Instance.EstimatedServerTime;
            price = Mathf.Max(minCoinPrice, Mathf.CeilToInt(coinPrice * Mathf.Clamp01((float)timeLeft / Mathf.Max(1, cooldown))));
            priceText.text = $"<sprite name=coin> {price}";
        }

        private void Buy()
        {
            if (controls.MainUser.Instance.GetUserState().coinBalance < price)
            {
                controls.AppManager.Flow.GoToPopup(AppPlace.PopupCoinShop).GetComponent<PopupCoinShop>().Init(true, price);
                return;
            }
            countdown.StopCounting();
            buyButton.interactable = false;
            onBuy?.Invoke();
        }
    }
}
