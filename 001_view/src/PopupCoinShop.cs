using DG.Tweening;
using network;
using services;
using TMPro;
using ui.screens;
using UnityEngine;
using view.store;

public class PopupCoinShop : PopupItem
{
    public CoinItemsSection coinItemsSection;

    private TMP_Text title;

    private void Awake()
    {
        appPlace = AppPlace.PopupCoinShop;
        coinItemsSection = content.GetComponentInChildren<CoinItemsSection>(true);
        title = content.Find("Title").GetComponent<TMP_Text>();
        coinItemsSection.Init(OnPurchaseSuccess, OnPurchaseFailed);
    }

    public void Init(bool isOutOfCoins, int coinPriceToBounce = 0)
    {
        title.text = isOutOfCoins ? "Not enough coins" : "Get coins";
        if (coinPriceToBounce > 0)
        {
            DOVirtual.DelayedCall(0.4f, () => coinItemsSection.BounceCoinPack(coinPriceToBounce)).SetTarget(this);
        }
    }

    private void OnPurchaseSuccess(string productId, MetaGameNetworkResponse response)
    {
        Debug.Log("PopupCoinShop::OnPurchaseSuccess " + productId);
        controls.AppManager.Flow.topBar.AutoUpdateCoins = true;
        ui.notifications.DisconnectionHandler.IsProhibitShow = false;
        BackClicked();
    }

    private void OnPurchaseFailed(string productId, MetaGameNetworkResponse response)
    {
        Debug.Log("PopupCoinShop::OnPurchaseFailed " + productId);
        controls.AppManager.Flow.topBar.AutoUpdateCoins = true;
        ui.notifications.DisconnectionHandler.IsProhibitShow = false;
    }
}
