/*
 * Base for the special offer cards: Set reads a SpecialOfferData and fills in the buy button, an
 * optional expiry countdown, a repeating shine sweep and the price texts. Subclasses must assign
 * shine before calling base Set, and must supply the point that coin particles fly from. A
 * coin-priced offer shows its coin price next to a rebuilt pre-discount price. Any other offer
 * takes both prices from the store item data. Every text write goes through UpdateText, which
 * finds a child by name and either fills its "xx" placeholder or replaces the whole text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Match3Engine.Models;
using Match3Engine.Data;
using controls;
using services;
using utils;
using view;
using System;

public abstract class SpecialOfferBaseTemplate : MonoBehaviour
{

    public Button.ButtonClickedEvent onClick;
    public SpecialOfferData offer;
    protected _2dxFX_Shiny_Reflect shine;
    private const float SHINE_FREQUENCY = 5f;
    protected Button buyButton;

    protected TextMeshProUGUI specialOfferExpiryText;

    public abstract Vector3 GetCoinsPosition();

    public virtual void ToggleBuyButton(bool intractable)
    {
        // A purchased offer keeps its button disabled whatever the caller asks for.
        buyButton.interactable = intractable && !offer.purchased;
    }
    public virtual void Set(SpecialOfferData offer)
    {
        // Children are looked up by name on each call, so the prefab must have a "SpecialOffer"
        // child with a Button and a "TimeLeftText" child.
        buyButton = transform.Find("SpecialOffer").GetComponent<Button>();
        // onClick is the button's own event, so listeners that PopupSpecialOffer adds here go
        // straight onto the button.
        onClick = buyButton.onClick;

        //reset shine state
        if (shine != null)
        {
            // Puts the effect back below the -0.1 start of the sweep, so a reused card does not
            // show a half-finished highlight.
            shine.Light = -0.5f;
        }

        this.offer = offer;
        var timeLeft = transform.Find("TimeLeftText");

        // An expiry of 0 means the offer has no timer. The text is hidden and
        // specialOfferExpiryText is not assigned in this call.
        if (offer.expiry == 0){
            timeLeft.gameObject.SetActive(false);
        }
        else{
            specialOfferExpiryText = timeLeft.GetComponent<TextMeshProUGUI>();

            Countdown timeLeftCountdown = timeLeft.gameObject.GetComponentInChildren<Countdown>();
            if(timeLeftCountdown != null){
                // Each countdown tick calls OnCountdownUpdated, which rewrites the expiry text.
                timeLeftCountdown.onCountdownUpdate = OnCountdownUpdated;
                timeLeftCountdown.StartCountdown(offer.expiry, true);
            }
        }

        // Cancels any Shine already scheduled before starting a new one, so calling Set again does
        // not stack several sweep loops.
        CancelInvoke();
        Shine();

        if(offer.coinPrice > 0){
            UpdateText("NewPriceText", String.Format("<sprite name=coin>{0}", offer.coinPrice));

            // Rebuilds the undiscounted price from the discount percent. For example, coinPrice
            // 300 with discount 40 gives 300 / 0.6 = 500, which stays 500 after rounding to a step
            // of 50.
            int oldPrice = Mathf.RoundToInt(offer.coinPrice / ((100 - offer.discount) / 100f));
            oldPrice = Helpers.RoundToStep(oldPrice, 50);

            UpdateText("OldPriceText", String.Format("<sprite name=\"large_coin\">{0}", oldPrice.ToString()));
        }
        else{

            // Real-money offers use the localized store price. If the product has no item data,
            // both price texts keep their prefab content.
            StoreItemData itemData = Configurations.general.store.GetItemData(offer.appStoreProductId);
            if(itemData != null){
                UpdateText("NewPriceText", itemData.localizedPriceString);
                UpdateText("OldPriceText", Helpers.GetOldPrice(itemData.localizedPrice, itemData.localizedPriceString, offer.discount));
            }
        }
    }

    protected void Shine()
    {
        if (shine == null)
        {
            return;
        }
        // Sweeps the light from -0.1 to 1.7 over 3 s, then schedules itself again after 5 s. The
        // loop only stops through CancelInvoke in Set or OnDestroy.
        DOVirtual.Float(-.1f, 1.7f, 3f, (value) =>
        {
            shine.Light = value;
        }).SetEase(Ease.OutSine);
        Invoke("Shine", SHINE_FREQUENCY);
    }

    protected void OnCountdownUpdated(int secondsLeft, string parsedTimeLeft)
    {
        String titleText;
        // There are three title forms. A purchased main offer counts down to the next offer, an
        // unpurchased main offer shows the bare time, and other slots show "Time left:".
        if (offer.slot == SpecialOfferSlot.MainOffer && offer.purchased)
        {
            titleText = "New offer in: " + parsedTimeLeft.ToUpper();
        }
        else if (offer.slot == SpecialOfferSlot.MainOffer)
        {
            titleText = parsedTimeLeft.ToUpper();
        }
        else
        {
            titleText = "Time left: " + parsedTimeLeft.ToUpper();
        }

        // Only writes when the text differs, so repeated ticks with the same string leave the
        // label untouched.
        if (specialOfferExpiryText.text != titleText)
        {
            specialOfferExpiryText.text = titleText;
        }
    }

    void OnDestroy()
    {
        // Stops the pending Shine invoke once the card is destroyed.
        CancelInvoke();
    }

    protected void UpdateText(String containerName, String newText)
    {
        var textToUpdate = this.transform.Find(containerName);

        // A missing container is ignored, so templates can leave out any of the named texts.
        if (textToUpdate != null)
        {
            var texts = textToUpdate.GetComponentsInChildren<TMP_Text>();

            foreach (var text in texts)
            {
                // A label holding the "xx" placeholder gets only that part replaced. Other labels
                // are overwritten entirely, except a child named "Title", which is left as is.
                if (text.text.Contains("xx"))
                {
                    // need to set manually only part of a text
                    text.text = text.text.Replace("xx", newText);
                }
                else if (text.gameObject.name != "Title")
                {
                    text.text = newText;
                }
            }

        }
    }
}
