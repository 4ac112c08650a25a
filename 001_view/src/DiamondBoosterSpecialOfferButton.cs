/*
 * Shows a button for the user's current booster-select special offer. The offer must be a diamond
 * booster offer or use the bulk-purchase booster template. Awake looks up the Countdown, the time
 * label and the Button, and hooks their events. UpdateState then reads the offer from MainUser and
 * either sets up the images and starts the countdown or hides the object. When the countdown
 * completes, UpdateState runs again. A click passes the stored offer to OnButtonClicked. Awake
 * must run before UpdateState, because UpdateState uses the countdown that Awake assigns.
 */
using System;
using controls;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;
using view.chests;

public class DiamondBoosterSpecialOfferButton : MonoBehaviour
{
    
    private Countdown countdown;
    private TMP_Text textTime;
    private SpecialOfferData offer;
    public Action<SpecialOfferData> OnButtonClicked;
    
    private void Awake()
    {
        countdown = GetComponent<Countdown>();
        textTime = transform.Find("TextTime").GetComponent<TMP_Text>();
        countdown.onCountdownUpdate += OnCountdownUpdate;
        countdown.onCountdownComplete += OnCountdownComplete;        
        
        
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void UpdateState()
    {
        offer = MainUser.Instance.CurrentBoosterSelectOffer;

        if (offer != null)
        {
            if (offer.isDiamondBoosterOffer || offer.templateId == "bulk-purchase-booster")
            {
                SpecialAbilityModel boosterConfig = Configurations.logic.specialAbilities.GetConfig(offer.boosters[0].boosterType);

                foreach (Transform child in transform.Find("Images"))  
                {
                    // Each child under Images is shown only if its name matches the booster type
                    // and the booster is Legendary, so for any other rarity every child is hidden
                    // here first.
                    child.gameObject.SetActive(child.name == boosterConfig.type && boosterConfig.rarity == SpecialAbilityModel.Rarity.Legendary);
                }

                // Rare turns on "Images/Silver" and Epic turns on "Images/Gold", and both replace
                // the card icon with the booster's inner image; Legendary skips this block.
                if (boosterConfig.rarity == SpecialAbilityModel.Rarity.Epic || boosterConfig.rarity == SpecialAbilityModel.Rarity.Rare)
                {
                    transform.Find(string.Format("Images/{0}", boosterConfig.rarity == SpecialAbilityModel.Rarity.Rare ? "Silver" : "Gold")).gameObject.SetActive(true);
                    transform.Find("CardIcon").GetComponent<Image>().sprite = PiggyBankSpriteMap.GetSpecialAbilityInnerImage(offer.boosters[0].boosterType);
                }

                countdown.StartCountdown(offer.expiry);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
        
    }

    private void OnCountdownUpdate(int totalSeconds, string timeLeftText)
    {
        textTime.text = "Offer ends in " + timeLeftText;
    }
    
    private void OnCountdownComplete()
    {
        // Re-reads the offer once time runs out: if it is gone or of another kind the button
        // hides, otherwise the countdown restarts with that offer's expiry.
        UpdateState();
    }

    private void OnClick()
    {
        Debug.Log("diamond booster button clicked");
        // A click before UpdateState has found an offer, or with no subscriber, does nothing.
        if (offer != null && OnButtonClicked != null)
        {
            OnButtonClicked.Invoke(offer);
        }
    }
}
