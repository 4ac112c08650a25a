/*
 * Popup for refilling a free ticket of one rarity tier, feeding that tier's stored time and
 * configured cooldown and coin prices into the base refill popup.
 */
using System;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using services;
using UnityEngine;
using UnityEngine.UI;

namespace ui.screens
{
    public class PopupRefillFreeTicket : screens.PopupRefillFreeItem {

        public Action<RarityTier> onBought;
        public RarityTier tier { get; private set; }

        protected override void Awake() {
            // Assigned before base.Awake so the value is already set when the base's Awake runs.
            appPlace = AppPlace.PopupRefillFreeTicket;
            base.Awake();
        }

        public void Init(RarityTier tier) {
            UserState state = controls.MainUser.Instance.GetUserState();
            FreeItemData data = controls.Configurations.general.freeTicketsData[tier];
            Init(state.freeTicketTimes[tier], data.cooldown, data.coinPrice, data.minCoinPrice);
            this.tier = tier;
            // Only the child of itemPosition whose name equals the tier's enum name stays visible.
            foreach (Transform item in itemPosition) {
                item.gameObject.SetActive(item.name == tier.ToString());
            }

            onBuy = delegate { onBought(this.tier); };
        }

        public void Close() { 
            BackClicked(); 
        }
    }
}
