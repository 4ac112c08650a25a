using Match3Engine.Data;
using Match3Engine.Models;
using services;
using TMPro;
using ui.abilities;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;

public class PopupBoosterShop : PopupItem
{
    private SpecialAbilityType boosterType;
    private bool refillMode;
    private Transform packsContainer;

    private void Awake()
    {
        appPlace = AppPlace.PopupBoosterShop;
        allowedPopupOnTop = new System.Collections.Generic.List<AppPlace> { AppPlace.PopupCoinShop };
        packsContainer = content.Find("Packs");
    }

    public void Init(SpecialAbilityType boosterType, bool refillMode)
    {
        this.boosterType = boosterType;
        this.refillMode = refillMode;

        SpecialAbilityModel model = controls.Configurations.logic.specialAbilities.GetConfig(boosterType);
        content.Find("Title").GetComponent<TMP_Text>().text = model.title;
        content.Find("Card/Image").GetComponent<Image>().sprite = AbilitiesSpriteMap.GetAbilitySprite(boosterType);

        for (int i = 0; i < packsContainer.childCount; i++)
        {
            Transform packItem = packsContainer.GetChild(i);
            packItem.gameObject.SetActive(model.packs != null && i < model.packs.Length);
            if (!packItem.gameObject.activeSelf)
            {
                continue;
            }
            SpecialAbilityPack pack = model.packs[i];
            packItem.Find("AmountText").GetComponent<TMP_Text>().text = "x" + pack.amount;
            Button button = packItem.Find("BuyButton").GetComponent<Button>();
            button.transform.Find("Text").GetComponent<TMP_Text>().text = $"<sprite name=coin> {pack.coinPrice}";
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => Buy(pack, button));
        }
    }

    private void Buy(SpecialAbilityPack pack, Button button)
    {
        if (controls.MainUser.Instance.GetUserState().coinBalance < pack.coinPrice)
        {
            controls.AppManager.Flow.GoToPopup(AppPlace.PopupCoinShop).GetComponent<PopupCoinShop>().Init(true, pack.coinPrice);
            return;
        }

        button.interactable = false;
        network.MetaGameServerManager.Instance.BuyAbilityPack(boosterType, refillMode, pack.amount, r =>
        {
            button.interactable = true;
            if (r.isSuccessful)
            {
                BackClicked();
            }
        });
    }
}
