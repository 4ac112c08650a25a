/*
 * Fills in each store item's localized price and display string at initialization, converting its
 * USD price with the Facebook user's exchange rate when FBManager has a currency code, and
 * otherwise keeping the USD value.
 */
using System.Collections.Generic;
using GalreTro;
using UnityEngine;
using UnityEngine.Events;
using utils.facebook;

public class FBPurchaseHandler : PurchaseHandler
{
    #region Public Methods

    /// <summary>
    /// Writes both localized fields onto each item returned by the store configuration, so if
    /// FBManager has no currency code yet, every item gets its plain USD price.
    /// </summary>
    public override void Init()
    {
        foreach (var item in controls.Configurations.general.store.GetAllItems())
        {
            var pair = GetLocalizedPrice(item.priceUSD);
            item.localizedPrice = pair.Key;
            item.localizedPriceString = pair.Value;
        }
    }

    /// <summary>
    /// Returns the rounded numeric price as the key and the display string as the value.
    /// </summary>
    private KeyValuePair<float, string> GetLocalizedPrice(float priceUSD)
    {
        float localizedPrice;
        string localizedPriceString;
        if (FBManager.UserCurrencyCode != null)
        {
            // Rounds to two decimals; for example, 1.99 USD at a rate of 0.9 gives 179.1, which
            // rounds to 179 and becomes 1.79, shown with the currency code appended.
            localizedPrice = Mathf.Round(priceUSD * FBManager.UserUSDToCurrencyExchange * 100f) * 0.01f;
            localizedPriceString = string.Format("{0}{1}",localizedPrice,FBManager.UserCurrencyCode);
        }
        else
        {
            localizedPrice = priceUSD;
            // Without a currency code, the USD price is used unchanged, with the dollar sign
            // placed after the number.
            localizedPriceString = string.Format("{0}$", localizedPrice);
        }
        
        return new KeyValuePair<float, string>(localizedPrice, localizedPriceString);
    }

    public override void Buy(string productID, string specialOfferId, UnityAction<string, network.MetaGameNetworkResponse> onSuccess = null, UnityAction<string, network.MetaGameNetworkResponse> onFailed = null)
    {
    }

    private void Consume(FBPurchaseManager.FBPurchase fbPurchase, string specialOfferId, UnityAction<string, network.MetaGameNetworkResponse> onSuccess = null, UnityAction<string, network.MetaGameNetworkResponse> onFailed = null)
    {
    }

    public override void Restore()
    {
       
    }
    #endregion
}
