/*
 * Store menu screen, a scroll view holding chest tiles, coin packs, a special-offer block, a
 * Facebook connect button and a rewarded-video button. InitStore refreshes all of them from
 * configuration and user state, and runs again after purchases and when the purchase handler
 * finishes initializing. Enter refreshes once per visit, using skipEnter until Exit clears it.
 * Special offers are paid either with money through PurchaseHandler or with coins through the game
 * server, and both paths end in OnSpecialOfferPurchaseSucceeded, which animates the offer and then
 * either claims a granted chest or refreshes.
 */
using System;
using System.Collections.Generic;
using controls;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using services;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using utils.facebook;
using view.chests;
using VoxelBusters.EssentialKit;

namespace view.store
{
    public class StoreScreen : ui.screens.MenuItem
    {
        private const float FADE_DURATION = 0.2f;
        private const float FLIGHT_DURATION = 0.3f;

        private const float SCROLL_DOWN_DURATION = 0.8f;
        private const float PRE_SCROLL_DURATION = 0.2f;
        private const string STORE_TWEEN_ID = "STORE_TWEEN_ID";

        /// <summary>
        /// Gathered in hierarchy order, and InitStore fills them by index, so there must be at
        /// least as many tiles as purchasable chests.
        /// </summary>
        private StorePiggyItem[] piggyItems;

        Transform piggiesContainer;
        CoinItemsSection coinsContainer;
        Transform facebookButton;
        Transform cameraSource;
        Transform cameraTarget;
        Image flightBG;
        SpecialOfferStoreItem specialOffer;
        StoreGeneralData data;
        Transform content;
        ScrollRect scrollRect;
        ui.RewardedVideoButton rvButton;
        /// <summary>
        /// Set by Enter and cleared by Exit or by a chest-granting offer; while set, Enter returns
        /// an empty sequence instead of refreshing.
        /// </summary>
        bool skipEnter = false;

        private string offerAnimationShownFor;

        public Action<bool> onVideoFinish;

        private void Awake()
        {
            appPlace = AppPlace.Store;
            content = transform.Find("Scroll View/Viewport/Content");

            scrollRect = transform.Find("Scroll View").GetComponent<ScrollRect>();
            piggiesContainer = content.Find("Chests");
            coinsContainer = content.GetComponentInChildren<CoinItemsSection>();
            facebookButton = content.Find("ButtonFB");
            specialOffer = content.Find("SpecialOfferContainer").GetComponent<SpecialOfferStoreItem>();

            piggyItems = piggiesContainer.GetComponentsInChildren<StorePiggyItem>();

            rvButton = content.Find("ButtonRVPigs").GetComponent<ui.RewardedVideoButton>();
            // The reward target is the top bar's coin icon position as it stood at Awake.
            rvButton.Init(services.VideoRewardType.Coins,  controls.AppManager.Flow.topBar.GetCoinIconTransform().position);
            rvButton.textRewardSuffix = " FREE COINS";
            rvButton.gameObject.SetActive(false);
        }

        public override void FirstInit()
        {
            InitStore();
        }

        public void InitStore()
        {
            Debug.Log("Init store");
            coinsContainer.Init(OnPurchaseSuccess, OnPurchaseFailed);

            // Shows only chests marked purchasable with default content, in configuration order,
            // one per tile index.
            List<ChestTierModel> availableChests = controls.Configurations.general.chestTiers.FindAll(chest => chest.purchasableInStore && chest.contentType == BoxContentType.Default);
            for (int index = 0; index < availableChests.Count; index++)
            {
                ChestTierModel item = availableChests[index];
                piggyItems[index].Set(item);
            }

            // update special offer if there are any and set on store screen
            var userState = controls.MainUser.Instance.GetUserState();

            var offers = controls.MainUser.Instance.CurrentStoreOffers;
            // An empty offer list hides the whole special-offer block.
            if (offers.Count == 0)
            {
                specialOffer.gameObject.SetActive(false);
            }
            else 
            {
                specialOffer.gameObject.SetActive(true);
                specialOffer.Init(offers, OnSpecialOfferClicked);
            }

            
            facebookButton.gameObject.SetActive(!MainUser.IsFbConnected);
            // Listeners are cleared on each refresh, so repeated InitStore calls don't stack login
            // handlers.
            facebookButton.GetComponent<Button>().onClick.RemoveAllListeners();
            if (!MainUser.IsFbConnected)
            {
                facebookButton.GetComponent<Button>().onClick.AddListener(OnLoginButtonClicked);
                facebookButton.Find("TextTop").GetComponent<TextMeshProUGUI>().text = "CONNECT WITH FACEBOOK";
                facebookButton.Find("TextReward").GetComponent<TextMeshProUGUI>().text = $"<sprite name=coins> {controls.Configurations.general.fbConnectCoinReward} FREE COINS";
            }

            rvButton.RecheckState();

            // Removing and then re-adding keeps at most one InitStore subscription from this path,
            // and none once the handler is initialized.
            PurchaseHandler.Instance.OnInitialized -= InitStore;
            if (!PurchaseHandler.Instance.isInitialized)
            {
                PurchaseHandler.Instance.OnInitialized += InitStore;
            }
        }

        public override Tween Enter()
        {
            // A repeat Enter in the same visit returns an empty sequence targeted at this screen.
            if (skipEnter)
            {
                return DOTween.Sequence().SetTarget(this);
            }
            skipEnter = true;
            data = controls.Configurations.general.store;

            if(MainUser.Instance.ShouldSendUIEvents())
                Singleton<network.MetaGameServerManager>.Instance.ReportEvent("store_enter");

            Sequence sequence = DOTween.Sequence();

            // Each visit starts scrolled to the top, which is 1 in ScrollRect's normalized
            // vertical position.
            scrollRect.verticalNormalizedPosition = 1;
            MainUser.Instance.onUserStateUpdated += OnUserUpdate;

            InitStore();

            base.Enter();

            // Remembers the hash of the offer set shown on this visit.
            if (specialOffer != null && specialOffer.gameObject.activeSelf &&
                this.offerAnimationShownFor != specialOffer.Hash())
            {
                this.offerAnimationShownFor = specialOffer.Hash();
            }

            return sequence;
        }

        public override Tween Exit()
        {
            skipEnter = false;
            Sequence sequence = DOTween.Sequence();
            MainUser.Instance.onUserStateUpdated -= OnUserUpdate;
            // Dropping a pending subscription stops a late purchase-handler init from refreshing a
            // hidden store.
            PurchaseHandler.Instance.OnInitialized -= InitStore;

            return sequence;
        }

        private void OnDestory()
        {
            DOTween.Kill(STORE_TWEEN_ID);
            MainUser.Instance.onUserStateUpdated -= OnUserUpdate;
            PurchaseHandler.Instance.OnInitialized -= InitStore;

        }

        void OnSpecialOfferClicked(ui.screens.SpecialOfferDynamicTemplate offerClicked)
        {
            // Buy buttons stay disabled until the purchase fails, succeeds with an error, or coins
            // turn out to be short.
            specialOffer.ToggleAllBuyButtonState(false);

            Debug.LogWarning("click special offer" + offerClicked.offer.offerId);

            // An offer with a store product id is paid with money, and disconnection notices are
            // held back until it resolves.
            if (!string.IsNullOrEmpty(offerClicked.offer.appStoreProductId))
            {
                ui.notifications.DisconnectionHandler.IsProhibitShow = true;
                PurchaseHandler.Instance.Buy(offerClicked.offer.appStoreProductId, offerClicked.offer.offerId, (pid, r) => { OnSpecialOfferPurchaseSucceeded(r);  } , OnPurchaseFailed);
            }
            else if (offerClicked.offer.coinPrice > MainUser.Instance.GetUserState().coinBalance)
            {
                // Not enough coins: shows the out-of-coins popup with the price and re-enables the
                // buy buttons.
                ui.screens.PopupOutOfCoins popup = controls.AppManager.Instance.flow.GoToPlace(AppPlace.PopupOutOfCoins).GetComponent<ui.screens.PopupOutOfCoins>();
                popup.Init(false,  offerClicked.offer.coinPrice);
                specialOffer.ToggleAllBuyButtonState(true);
            }
            else
            {
                // Coin purchases go to the game server, whose response reaches the same handler as
                // money purchases.
                Singleton<network.MetaGameServerManager>.Instance.BuySpecialOfferForCoins(offerClicked.offer.offerId, OnSpecialOfferPurchaseSucceeded);
            }
        }

        void OnSpecialOfferPurchaseSucceeded(network.MetaGameNetworkResponse response)
        {
            if (response.isSuccessful)
            {
                Debug.LogFormat("StoreScreenView::OnSpecialOfferPurchaseSucceeded true");

                string offerId = response.responseData["offerId"].ToString();
                // The purchased template is found by the offer id that the response echoes back.
                var offerItem = specialOffer.offerTemplates.Find(offerIteum=> {  return offerIteum.offer.offerId == offerId; } );
                if (offerItem == null) { return; }

                offerItem.PlayPurchaseAnimation(true);

                // A non-null chestId means the offer granted a chest, whose claim runs one second
                // later on unscaled time, tagged with the store tween id.
                bool containsChest = response.responseData["chestId"] != null;
                if (containsChest)
                {
                    string chestId = (string)response.responseData["chestId"];
                    // Cleared so the next Enter after the chest flow refreshes the store again.
                    skipEnter = false;
                    
                    DOVirtual.DelayedCall(1, () =>
                    {
                        ChestOpenView.ClaimChest(chestId);
                    }, true).SetId(STORE_TWEEN_ID);
                }
                else
                {
                    InitStore();
                }
            }
            else
            {
                Debug.LogFormat("StoreScreenView::OnSpecialOfferPurchaseSucceeded false " + response.failureReason);
                specialOffer.ToggleAllBuyButtonState(true);
            }
            // Re-allows disconnection notices after either outcome.
            ui.notifications.DisconnectionHandler.IsProhibitShow = false;

        }
        void OnPurchaseSuccess(string productId, network.MetaGameNetworkResponse response)
        {
            Debug.LogFormat("StoreScreenView::OnPurchaseSuccess for "+ productId);
            InitStore();
        }

        void OnPurchaseFailed(string productId, network.MetaGameNetworkResponse response)
        {
            Debug.LogFormat("StoreScreenView::OnPurchaseFailed for " + productId);
            // On failure, top-bar coin auto-updating and the offer buttons are turned back on
            // before the refresh.
            AppManager.Flow.topBar.AutoUpdateCoins = true;
            ui.notifications.DisconnectionHandler.IsProhibitShow = false;
            specialOffer.ToggleAllBuyButtonState(true);
            InitStore();
        }

        public void OnLoginButtonClicked()
        {
            FBManager.ConnectToFacebook((bool result) =>
            {
                Debug.LogFormat("Connected to FB {0}", result);
            });
        }

        public void SetSourceTargetLocators()
        {
            cameraSource.position = Camera.main.transform.position;
            Vector3 targCamera = cameraTarget.position;
            // The target keeps its x and y but takes the source's z, which is the camera's depth.
            targCamera.z = cameraSource.position.z;
            cameraTarget.position = targCamera;
        }

        public void GoToChests()
        {
            float animdelay = 0.05f;
            // 0.05 lies near the bottom in normalized scroll terms; the punch starts 0.2 s in,
            // while the 0.8 s scroll is still running.
            this.ScrollTo(animdelay);
            piggiesContainer.DOPunchScale(Vector3.one * MINIMUM_ACTION_DURATION, 1, 7, 0.6f).SetDelay(PRE_SCROLL_DURATION);
        }

        public void BounceCoinPack(int coinsAmount)
        {
            coinsContainer.BounceCoinPack(coinsAmount);
        }

        public void GoToCoins()
        {
            float value = 0;
            // With the offer block visible the target is 0.48; otherwise it is 1, the top.
            if (specialOffer.gameObject.activeSelf)
            {
                value = 0.48f;
            }
            else
            {
                value = 1;
            }
            this.ScrollTo(value);
        }

        Tween ScrollTo(float scrollVal)
        {
            // Moves from the current position over 0.8 s, tagged so that DOTween.Kill with
            // STORE_TWEEN_ID can cancel it.
            return DOVirtual.Float(scrollRect.verticalNormalizedPosition, scrollVal, SCROLL_DOWN_DURATION, val =>
                {
                    scrollRect.verticalNormalizedPosition = val;
                }).SetEase(Ease.InOutCirc).SetId(STORE_TWEEN_ID);        
        }

        void OnUserUpdate(UserState oldState, UserState newState)
        {
            Debug.Log("User has updated - refresh store");
        }

    }
}
