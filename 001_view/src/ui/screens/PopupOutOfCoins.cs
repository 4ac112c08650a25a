/*
 * Offers the player who lacks coins a single button that opens a coin purchase screen: either the
 * coin shop popup or the store switched to its coins section. If Init supplied a positive price,
 * the coin pack for that price is bounced after a short delay. Init must run before the click for
 * its values to apply; without it, the button opens the coin shop popup and nothing bounces.
 */
using services;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using controls;
using DG.Tweening;

namespace ui.screens {
    public class PopupOutOfCoins : PopupItem {

        Transform container;
        private int coinPriceToBounce = 0;
        private bool useCoinShopPopup = true;

        public PopupOutOfCoins() {
        }

        void Awake() { 
            container = transform.Find("Content");

            container.Find("ShopButton").GetComponent<Button>().onClick.AddListener( OnShopClicked);

            // Lets the coin shop popup that the shop button opens appear on top of this popup.
            allowedPopupOnTop = new List<AppPlace> { AppPlace.PopupCoinShop };
        }

        private void OnShopClicked() {
            if (useCoinShopPopup) {
                PopupCoinShop popup = AppManager.Instance.flow.GoToPopup(AppPlace.PopupCoinShop).GetComponent<PopupCoinShop>();
                if (coinPriceToBounce > 0) {
                    // The bounce runs 0.2 seconds after the popup opens; the true argument makes
                    // DOTween ignore Unity's time scale, so the call still fires if time is
                    // paused.
                    DOVirtual.DelayedCall(0.2f, () => {
                        popup.coinItemsSection.BounceCoinPack(coinPriceToBounce);
                    }, true);
                }
            } else {
                view.store.StoreScreen store = AppManager.Instance.flow.GoToPlace(AppPlace.Store).GetComponent<view.store.StoreScreen>();
                store.GoToCoins();
                if (coinPriceToBounce > 0) {
                    // The store path waits longer, 0.6 seconds, because the store has first been
                    // switched to its coins section by GoToCoins.
                    DOVirtual.DelayedCall(0.6f, () => {
                        store.BounceCoinPack(coinPriceToBounce);
                    }, true);
                }
            }
        }

        public void Init(bool useCoinShopPopup = true, int coinPriceToBounce = 0) {
            this.coinPriceToBounce = coinPriceToBounce;
            this.useCoinShopPopup = useCoinShopPopup;
        }
    }
}
