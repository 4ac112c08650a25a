/*
 * Connects platform store purchases to the game server and records analytics for them. Init copies
 * localized store prices onto the configured items and subscribes to purchase completions. Buy and
 * Restore hand each purchase to Consume, which reports it to the server and then finishes the
 * product in the store. The special offer id chosen at purchase time is kept in PlayerPrefs under
 * a key built from the product id, so later completions and restores can read it back.
 */
using controls;
using Facebook.Unity;
using Match3Engine.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using GalreTro;
using network;

public class MobilePurchaseHandler : PurchaseHandler
{
    public override void Init()
    {
        // Configured items carry separate iOS and Android store ids, and the running platform
        // picks which one is used here and in Buy and Consume.
        bool isIOS = Application.platform == RuntimePlatform.IPhonePlayer;
        foreach (var item in Configurations.general.store.GetAllItems())
        {
            Product product = Singleton<Purchaser>.Instance.GetProduct(isIOS ? item.iosId : item.androidId);
            // Items whose store product is not found keep whatever price values they already had.
            if (product != null)
            {
                item.localizedPrice = (float)product.metadata.localizedPrice;
                item.localizedPriceString = product.metadata.localizedPriceString;
                // If the store gives no formatted price, the raw number is used instead, so 0.99
                // becomes "0.99" with no currency symbol.
                if (string.IsNullOrEmpty(item.localizedPriceString))
                    item.localizedPriceString = item.localizedPrice.ToString();
            }

        }
        // Each call to Init adds another handler to this event, so Init is meant to run once.
        Singleton<Purchaser>.Instance.PurchaseComplete += (Product product) =>
        {
            // PlayerPrefs.GetString returns an empty string when no offer id was saved for this
            // product.
            string offerId = PlayerPrefs.GetString(string.Format("offer_id_{0}", product.definition.id));
            Consume(product, offerId,
                (string productID, MetaGameNetworkResponse r) =>
                {
                    if (r.isSuccessful)
                    {
                        // 成功
                    }
                });
        };
    }


    
    public override void Buy(string productID, string specialOfferId, UnityAction<string, MetaGameNetworkResponse> onSuccess = null, UnityAction<string, MetaGameNetworkResponse> onFailed = null)
    {
        // Before initialization the call returns without calling either callback.
        if (!isInitialized)
            return;
        
        // The offer id is saved before the store is asked to buy, so that a completion arriving
        // through the PurchaseComplete event or Restore can still find it.
        PlayerPrefs.SetString(string.Format("offer_id_{0}", productID), specialOfferId);

        StoreItemData storeItemData = Configurations.general.store.GetAllItems().Find(i => i.id == productID);
        bool isIOS = Application.platform == RuntimePlatform.IPhonePlayer;

        PurchaseManager.Instance.Buy(isIOS ? storeItemData.iosId : storeItemData.androidId
            , delegate (PurchaseManager.Purchase purchase) {
                MobilePurchaseManager.MobilePurchase mobilePurchase = (MobilePurchaseManager.MobilePurchase)purchase;
                Consume(mobilePurchase, specialOfferId, onSuccess, onFailed);
        }
        , delegate (string errorMsg) {
            // A store failure builds a response with success false and the store's error text as
            // the reason, then hands it to onFailed.
            Singleton<MetaGameServerManager>.Instance.Ping();
            if (onFailed != null)
            {
                JObject data = new JObject();
                data.Add("serverTime", 0);
                data.Add("success", false);
                data.Add("reason", errorMsg);
                onFailed(productID, new MetaGameNetworkResponse(data));
            }
        });
    }
    public override void Restore()
    {
        if (!isInitialized)
            return;

        // Each restored purchase goes through the same server consume step as a new one, using
        // whatever offer id is still saved.
        PurchaseManager.Instance.Restore(delegate (PurchaseManager.Purchase purchase) {
            MobilePurchaseManager.MobilePurchase mobilePurchase = (MobilePurchaseManager.MobilePurchase)purchase;
            string offerId = PlayerPrefs.GetString(string.Format("offer_id_{0}", mobilePurchase.product.definition.id));
            Consume(mobilePurchase, offerId,
                (string productID, MetaGameNetworkResponse r) => {
                    if (r.isSuccessful)
                    {
                        // 成功
                    }
                });
        });
    }

    private void Consume(MobilePurchaseManager.MobilePurchase mobilePurchase, string specialOfferId, UnityAction<string, MetaGameNetworkResponse> onSuccess = null, UnityAction<string, MetaGameNetworkResponse> onFailed = null)
    {
        Consume(mobilePurchase.product, specialOfferId, onSuccess, onFailed);
    }
    private void Consume(Product product, string specialOfferId, UnityAction<string, MetaGameNetworkResponse> onSuccess = null, UnityAction<string, MetaGameNetworkResponse> onFailed = null)
    {
        if (!isInitialized)
            return;
        
        bool isIOS = Application.platform == RuntimePlatform.IPhonePlayer;
        // This is the reverse of the lookup in Buy: the store product id is matched to the
        // configured item for the current platform.
        StoreItemData storeItemData = Configurations.general.store.GetAllItems().Find(i => isIOS ? i.iosId==product.definition.id : i.androidId == product.definition.id);
        // Products with no configured item are dropped without calling either callback.
        if (storeItemData==null)
            return;
        Singleton<MetaGameServerManager>.Instance.Purchased(product, specialOfferId, delegate (MetaGameNetworkResponse response) {
            string productID = (product == null) ? "null product" : product.definition.id;
            Debug.Log("MobilePurchaseHandler::NetworkManager::Purchased " + product.definition.id + " successful=" + response.isSuccessful.ToString());
            // A purchase the server has already consumed counts as done, so the store product is
            // still finished and its saved offer id cleared.
            if (response.isSuccessful || response.failureReason == "purchase_already_consumed")
            {
                // 成功
                Singleton<Purchaser>.Instance.ConsumeProduct(product);
                PlayerPrefs.DeleteKey(string.Format("offer_id_{0}", productID));
            }
            else
            {
                // On server failure, control returns here, so neither analytics nor onSuccess
                // runs.
                Debug.LogError("consume_purchase_failed");
                if (onFailed != null)
                {
                    JObject data = new JObject();
                    data.Add("serverTime", 0);
                    data.Add("success", false);
                    data.Add("reason", "null");
                    onFailed(productID, new MetaGameNetworkResponse(data));
                }
                return;
            }

            // Analytics run only on a real success, never for the already-consumed case.
            if (response.isSuccessful)
            {
                Dictionary<string, string> eventValues = new Dictionary<string, string>();
                eventValues.Add(AFInAppEvents.CURRENCY, product.metadata.isoCurrencyCode);
                eventValues.Add(AFInAppEvents.REVENUE, product.metadata.localizedPrice.ToString());
                eventValues.Add(AFInAppEvents.QUANTITY, "1");
                AppsFlyer.trackRichEvent(AFInAppEvents.PURCHASE, eventValues);
                string receipt = product.receipt;
                string currencyCode = product.metadata.isoCurrencyCode;
                // The price is converted to whole cents, and decimal.ToInt32 truncates, so 4.99
                // gives 499 and 4.999 gives 499.
                int iapPrice = decimal.ToInt32(product.metadata.localizedPrice * 100);

                FB.LogPurchase(
                    (float)product.metadata.localizedPrice,
                    product.metadata.isoCurrencyCode
                );

                if (!isIOS)
                {
                    // Only the Android receipt is parsed, because its nested payload carries the
                    // json and signature that the Google Play business event needs.
                    GameAnalyticsReceipt productReceipt = JsonUtility.FromJson<GameAnalyticsReceipt>(receipt);
                    var payload = JsonUtility.FromJson<GameAnalyticsPayloadAndroid>(productReceipt.Payload);

                    GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(
                        currencyCode,
                        iapPrice,
                        "iap_item",
                        productID,
                        "my_cart",
                        payload.json,
                        payload.signature
                    );
                }
            }
                                                
            // onSuccess also runs for the already-consumed case, with the server response passed
            // through unchanged.
            if (onSuccess != null)
            {
                Debug.Log("MobilePurchaseHandler::PurchaseComplete event fired");
                onSuccess(productID, response);
            }

        }, storeItemData.id);
    }
}
