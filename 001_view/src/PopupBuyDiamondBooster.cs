using System;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using services;
using TMPro;
using ui.abilities;
using ui.notifications;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;

public class PopupBuyDiamondBooster : PopupItem
{
    private SpecialOfferData offerData;
    private Action<SpecialAbilityType> onBought;
    private Button buyButton;

    private void Awake()
    {
        appPlace = AppPlace.PopupBuyDiamondBooster;
        buyButton = content.Find("BuyButton").GetComponent<Button>();
        buyButton.onClick.AddListener(OnBuyClicked);
    }

    public void Init(SpecialOfferData offer, Action<SpecialAbilityType> onBought)
    {
        offerData = offer;
        this.onBought = onBought;

        var boosterType = offer.products[0].boosterType;
        var model = controls.Configurations.logic.specialAbilities.GetConfig(boosterType);
        content.Find("Title").GetComponent<TMP_Text>().text = model.title;
        content.Find("Description").GetComponent<TMP_Text>().text = model.description;
        content.Find("Card/Image").GetComponent<Image>().sprite = AbilitiesSpriteMap.GetAbilitySprite(boosterType);
        StoreItemData itemData = controls.Configurations.general.store.GetItemData(offer.appStoreProductId);
        buyButton.transform.Find("Text").GetComponent<TMP_Text>().text = itemData != null ? itemData.localizedPriceString : string.Empty;
    }

    private void OnBuyClicked()
    {
        buyButton.interactable = false;
        DisconnectionHandler.IsProhibitShow = true;
        PurchaseHandler.Instance.Buy(offerData.appStoreProductId, offerData.offerId, OnPurchaseSuccess, OnPurchaseFailed);
    }

    private void OnPurchaseSuccess(string productId, MetaGameNetworkResponse response)
    {
        DisconnectionHandler.IsProhibitShow = false;
        onBought?.Invoke(offerData.products[0].boosterType);
        BackClicked();
    }

    private void OnPurchaseFailed(string productId, MetaGameNetworkResponse response)
    {
        Debug.Log("PopupBuyDiamondBooster::OnPurchaseFailed " + productId);
        DisconnectionHandler.IsProhibitShow = false;
        buyButton.interactable = true;
    }
}
