/*
 * A custom template for an offer of a single booster. After the base setup, it reads the first
 * product, looks up that booster's config and shows only the child visuals whose names match the
 * booster's rarity, its type and the card amount. It then fills in the amount and description
 * texts, and shows the unlock title when the player has no charges of that booster yet.
 */
using utils;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using services;
using TMPro;
using controls;
using view;
using Match3Engine.Models;
using Match3Engine.Data;
using view.chests;

namespace ui.screens
{
    public class SpecialOfferBulkPurchaseBoosterTemplate : SpecialOfferCustomTemplate
    {
        public override void Set(SpecialOfferData offer){
            base.Set(offer);

            // Only the first product is used; the offer must contain at least one.
            var specialOfferProduct = offer.products[0];

            var booster = Configurations.logic.specialAbilities.GetConfig(specialOfferProduct.boosterType);

            // Rarity 1 maps to "Silver" and every other value maps to "Gold". The result is
            // matched against child names below.
            string rarity = booster.rarity == 1 ? "Silver" : "Gold";

            foreach (Transform frame in this.transform.Find("Frame")){
                frame.gameObject.SetActive(frame.name == rarity);
            }

            foreach(Transform boosterLogo in this.transform.Find("BoosterLogo")){
                boosterLogo.gameObject.SetActive(boosterLogo.name == booster.type);
            }

            foreach (Transform stackDef in this.transform.Find("CardsStack")){
                // The stack child name is the rarity plus the amount. For example, a Gold booster
                // with amount 5 activates "Gold5" and hides the rest. If no child matches, every
                // stack is hidden.
                if(stackDef.name == rarity + specialOfferProduct.amount.ToString()){
                    stackDef.gameObject.SetActive(true);

                    stackDef.Find("CardIcon").GetComponent<Image>().sprite = PiggyBankSpriteMap.GetSpecialAbilityInnerImage(specialOfferProduct.boosterType);
                }
                else{
                    stackDef.gameObject.SetActive(false);
                }
            }

            this.transform.Find("CardsAmountBadge/Text").GetComponent<TMP_Text>().text = specialOfferProduct.amount.ToString();
            this.transform.Find("BoosterDescription/Text").GetComponent<TMP_Text>().text = booster.description;

            // "UnlockTitle" is shown when the user's abilityCharges has no entry for this booster
            // type.
            this.transform.Find("UnlockTitle").gameObject.SetActive(!MainUser.Instance.GetUserState().abilityCharges.ContainsKey(specialOfferProduct.boosterType));

        }

    }
}
