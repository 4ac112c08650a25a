using System;
using Match3Engine.Data;
using Match3Engine.Models;
using services;
using UnityEngine;

public class PopupRefillFreeBooster : ui.screens.PopupRefillFreeItem
{
    public Action<SpecialAbilityType> onBought;
    public SpecialAbilityType boosterType { get; private set; }

    protected override void Awake()
    {
        appPlace = AppPlace.PopupRefillFreeBooster;
        base.Awake();
    }

    public void Init(SpecialAbilityType boosterType)
    {
        this.boosterType = boosterType;
        UserState state = controls.MainUser.Instance.GetUserState();
        FreeItemData data = controls.Configurations.general.freeBoostersData[boosterType];
        Init(state.freeBoosterTimes[boosterType], data.cooldown, data.coinPrice, data.minCoinPrice);
        foreach (Transform item in itemPosition)
        {
            item.gameObject.SetActive(item.name == boosterType.ToString());
        }

        onBuy = delegate
        {
            network.MetaGameServerManager.Instance.BuyBoosterRefillNow(this.boosterType, r =>
            {
                if (r.isSuccessful)
                {
                    BackClicked();
                    onBought?.Invoke(this.boosterType);
                }
            });
        };
    }
}
