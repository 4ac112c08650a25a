/*
 * A popup that shows one special offer, built from a template prefab chosen by the offer's
 * templateId. A static cache holds templates loaded from asset bundles. PrepareTemplateCache drops
 * bundles that only expired offers use and starts async loads for active ones, and CanDisplay
 * checks that a template exists either in the cache or as a local prefab. Init creates the
 * template through SetTemplate, hooks its buy button and reports an impression. A purchase then
 * runs through PurchaseHandler: on success the popup emits coins and either opens a chest or
 * closes itself, and on failure it restores the top bar and the button.
 */
using System;
using System.Collections.Generic;
using controls;
using UnityEngine;

using TMPro;
using DG.Tweening;
using Match3Engine.Models;
using Match3Engine.Data;
using network;
using services;
using ui;
using ui.notifications;
using UnityEngine.UI;
using utils;
using view.chests;
using UnityEngine.Assertions;
using System.Linq;
using view.effects;
using view;

namespace ui.screens
{
    public class PopupSpecialOffer : PopupItem
    {
        Transform container;
        SpecialOfferData offerData;
        public SpecialOfferCustomTemplate specialOfferItem;

        private UnityEngine.Purchasing.Product product;

        /// <summary>
        /// Shared by every popup and keyed by template id. It holds only bundle-loaded prefabs;
        /// local prefabs are fetched through PrefabManager instead.
        /// </summary>
        private static Dictionary<string, GameObject> templatesFromBundles = new Dictionary<string, GameObject>();
        private GameObject templateResource;

        public static void PrepareTemplateCache(UserState userState){
            var now = Singleton<MetaGameServerManager>.Instance.EstimatedServerTime;
            // An offer counts as expired when it is not a main offer, its expiry is before the
            // estimated server time and it has a template. An expiry exactly equal to now falls
            // into neither list.
            List<String> expiedOffersIds = userState.specialOffers.FindAll((offer) => {
                return offer.slot != SpecialOfferSlot.MainOffer && offer.expiry < now && !String.IsNullOrEmpty(offer.templateId);
            }).Select(offer => offer.templateId).ToList();
            expiedOffersIds = expiedOffersIds.Distinct().ToList();

            List<String> activeOffersIds = userState.specialOffers.FindAll((offer) => {
                return offer.slot != SpecialOfferSlot.MainOffer && offer.expiry > now && !String.IsNullOrEmpty(offer.templateId);
            }).Select(offer => offer.templateId).ToList();
            activeOffersIds = activeOffersIds.Distinct().ToList();

            foreach (var offerTemplateId in expiedOffersIds){
                // A template is unloaded only if no active offer still uses it. If one expired
                // offer and one active offer share a template id, the bundle stays cached.
                if(!activeOffersIds.Contains(offerTemplateId)){
                    AssetBundlesManager.Instance.ClearCached(String.Format("specialoffers/{0}", offerTemplateId));
                    templatesFromBundles.Remove(offerTemplateId);
                }
            }


            foreach (var activeTemplateId in activeOffersIds){
                String templateName = activeTemplateId;
                // Loads from a bundle only when there is no local prefab and no cached copy. The
                // load is async, so CanDisplay stays false for this template until the callback
                // stores it.
                if(PrefabManager.Fetch<GameObject>("Prefabs/specialOffers", templateName) == null 
                && !templatesFromBundles.ContainsKey(templateName)){
                    AssetBundlesManager.Instance.GetAssetAsync<GameObject>(String.Format("specialoffers/{0}", templateName), String.Format("popup-{0}.prefab", templateName), (templateGO) =>
                    {
                        if (templateGO != null)
                        {
                            templatesFromBundles[templateName] = templateGO;
                            // The cached prefab is kept inactive; SetTemplate activates each
                            // instance after cloning it.
                            templateGO.SetActive(false);
                        }
                    });
                }
            }
        }

        public static bool CanDisplay(SpecialOfferData offer){

            // A null offer cannot be displayed. Otherwise the template must be in the bundle cache
            // or under Prefabs/specialOffers.
            return offer != null && (templatesFromBundles.ContainsKey(offer.templateId) || PrefabManager.Fetch<GameObject>("Prefabs/specialOffers", offer.templateId) != null);
        }

        void Awake()
        {
            container = transform.Find("Content");
        }

        public override Tween Exit()
        {
            // Drops the subscription that SetTemplate may have added, so a closed popup is not
            // rebuilt when the purchase system finishes starting.
            PurchaseHandler.Instance.OnInitialized -= ResetTemplate;
            return base.Exit();
        }

        void OnDestory(){
            PurchaseHandler.Instance.OnInitialized -= ResetTemplate;
        }

        public void Init(SpecialOfferData offer)
        {
            offerData = offer;
            // A missing template id falls back to the coin deal template, and that default is
            // written back into the passed offer.
            if(offerData.templateId == null)
            {
                offerData.templateId = "deal-of-the-day-coins";
            }

            SetTemplate(offerData.templateId);

            // Must run after SetTemplate, because specialOfferItem and its onClick only exist once
            // the template has been created.
            specialOfferItem.onClick.AddListener(OnBuyClicked);

            // The impression is reported 1 s after Init, not right away.
            DOVirtual.DelayedCall(1f, () => {
                MetaGameServerManager.Instance.ReportOfferImpression(offerData.offerId);
            });

        }

        void OnBuyClicked(){
            // Disables the button for the whole purchase. Only OnPurchaseFailed turns it back on.
            specialOfferItem.ToggleBuyButton(false);
            Debug.Log("OnBuyClicked");

            // Suppresses the disconnection popup and freezes the top bar coin count, so the new
            // balance only appears when the emitted coins arrive.
            DisconnectionHandler.IsProhibitShow = true;
            AppManager.Flow.topBar.AutoUpdateCoins = false;

            PurchaseHandler.Instance.Buy(offerData.appStoreProductId, offerData.offerId, OnPurchaseSuccess, OnPurchaseFailed);
        }

        void OnPurchaseSuccess(string productId, MetaGameNetworkResponse response)
        {
            Debug.LogFormat("PopupSpecialOffer::OnPurchaseSuccess for " + productId);

            // Blocks back navigation while the reward plays out.
            blockBack = true;

            var sequence = DOTween.Sequence();

            // Coins fly out at the start of the sequence, and only when the offer grants coins.
            if(offerData.coins != null){
                sequence.InsertCallback(0f, () => {
                    EmitCoins(specialOfferItem.GetCoinsPosition());
                });
            }
				
            // When the server response names a chest, that chest is claimed after 2 s and the
            // popup is left open. Otherwise the popup unblocks back navigation and closes itself
            // after 2 s.
            if(response.responseData["chestId"] != null)
            {
                string chestId = (string)response.responseData["chestId"];
                DOVirtual.DelayedCall(2f, () =>
                {
                    ChestOpenView.ClaimChest(chestId );
                });
            }
            else{                
                sequence.InsertCallback(2f, () => {
                    blockBack = false;
                    BackClicked();
                });
            }
            

        }

        void OnPurchaseFailed(string productId, MetaGameNetworkResponse response)
        {
            Debug.LogFormat("PopupSpecialOffer::OnPurchaseFailed for " + productId);
            // Undoes the flags set in OnBuyClicked so the player can retry.
            DisconnectionHandler.IsProhibitShow = false;
            AppManager.Flow.topBar.AutoUpdateCoins = true;

            specialOfferItem.ToggleBuyButton(true);
        }

        void EmitCoins(Vector3 sourcePosition){

            // Sends 20 spinning coins that fly for 1.2 to 1.4 s. When the first one reaches the
            // top bar, coin auto-update is turned back on and the bar refreshes.
            EmitterParams emitterParams = new EmitterParams(){
                minDuration = 1.2f,
                maxDuration = 1.4f,
                lifetime = MINIMUM_ACTION_DURATION,
                enableSpinning = true,
                amount = 20,
                spread = 1.4f,
                firstParticleReachedTarget = () => {
                    AppManager.Flow.topBar.AutoUpdateCoins = true;
                    AppManager.Flow.topBar.UpdateInfo(true);
                },
            };

            OnScreenEffects.EmitParticlesCluster(PrefabTypes.Effects.CoinParticle, 
                                                 sourcePosition, 
                                                 AppManager.Flow.topBar.GetCoinIconTransform().position, 
                                                 emitterParams);                     
        }

        void SetTemplate(String templateId)
        {
            // do not refresh template, when changing offer
            if (templateResource != null)
            {
                return;
            }

            // A bundle template takes precedence over a local prefab with the same id.
            if (templatesFromBundles.ContainsKey(templateId))
            {
                templateResource = templatesFromBundles[templateId];
            }
            else
            {
                templateResource = PrefabManager.Fetch<GameObject>("Prefabs/specialOffers", templateId);
            }

            // The clone is placed first among content's children, at unit scale and local origin,
            // and then filled from offerData.
            var specialOffer = Instantiate(templateResource);
            specialOfferItem = specialOffer.GetComponent<SpecialOfferCustomTemplate>();

            specialOfferItem.gameObject.SetActive(true);
            specialOfferItem.transform.SetParent(content);
            specialOfferItem.transform.SetSiblingIndex(0);
            specialOfferItem.transform.localScale = Vector3.one;
            specialOfferItem.transform.localPosition = Vector3.zero;

            specialOfferItem.Set(offerData);

            // A template that has its own "ButtonBack" replaces the popup's default back button.
            if (specialOfferItem.transform.Find("ButtonBack") != null)
            {
                Debug.LogWarning("Override bacj!");
                OverrideBackButton();
            }

            // Removes the handler before the conditional add, so it is never subscribed twice. It
            // is only added while the purchase system is not yet initialized.
            PurchaseHandler.Instance.OnInitialized -= ResetTemplate;
            if (!PurchaseHandler.Instance.isInitialized)
            {
                PurchaseHandler.Instance.OnInitialized += ResetTemplate;
            }
        }

        void OverrideBackButton()
        {
            // Hides the popup's own back button and sends the template's button to the same
            // BackClicked.
            buttonBack.gameObject.SetActive(false);
            Button backButton = specialOfferItem.transform.Find("ButtonBack").GetComponent<Button>();
            backButton.onClick.AddListener(BackClicked);
        }

        void ResetTemplate()
        {
            SetTemplate(offerData.templateId);
        }
    }
}
