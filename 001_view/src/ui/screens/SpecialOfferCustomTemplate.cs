/*
 * A template that writes the coins, title, booster, ticket and discount texts into named children
 * after the base price setup. The discount shows as a percentage below 50 and as a value
 * multiplier from 50 up. It also gives the point that purchase coin particles start from.
 */
using DG.Tweening;
using Match3Engine.Models;
using UnityEngine;

namespace ui.screens
{
    public class SpecialOfferCustomTemplate : SpecialOfferBaseTemplate
    {
        public override Vector3 GetCoinsPosition()
		{
            // Coins fly from the "Coins/Text" label when the template has one, and from the
            // template root otherwise.
            Transform coins = this.transform.Find("Coins/Text");

            if (coins != null)
            {
                return coins.position;
            }

            return this.transform.position;
        }

        public override void Set(SpecialOfferData offer)
        {
            // Must be assigned before base.Set, which resets and starts the shine. The template
            // needs a "Shine" child with this effect.
            shine = this.transform.Find("Shine").GetComponent<_2dxFX_Shiny_Reflect>();
            base.Set(offer);

            if (offer.coins != null)
            {
                // The coin amount is shortened, then optionally gets a " COINS" suffix and then a
                // coin sprite prefix.
                var coins = utils.Helpers.ShortenNumberToString(offer.coins.amount, 0);
            
                Debug.LogWarning("addCoinsSuffix" + offer.addCoinsSuffix);
                if (offer.addCoinsSuffix){
                    coins += " COINS";
                }

                if (offer.showCoinIcon)
                {
                    coins = "<sprite name=coin>" + coins;
                }

                UpdateText("Coins", coins);
            }

            UpdateText("TitleText", offer.offerText);

            // Only the first booster and the first ticket entry are shown.
            if (offer.boosters.Count > 0)
            {
                UpdateText("Boosters", offer.boosters[0].amount.ToString());
            }

            if (offer.tickets.Count > 0)
            {
                UpdateText("Tickets", offer.tickets[0].amount.ToString());
            }

            string discount = string.Empty;
            string discountFormat = string.Empty;

            // Below 50 the badge shows a percentage, e.g. 30 becomes "30% OFF". From 50 it shows
            // 100 / (100 - discount) rounded: 75 gives 4 and "X4 VALUE", while 60 gives 2.5, which
            // Mathf.RoundToInt rounds to 2.
            if (offer.discount < 50)
            {
                discount = offer.discount.ToString();
                // The "mega-booster-pack" template gets a two-line version of each format.
                discountFormat = offer.templateId == "mega-booster-pack" ? "{0}%\nOFF" : "{0}% OFF";
            }
            else
            {
                discount = Mathf.RoundToInt(100f / (100 - offer.discount)).ToString();
                discountFormat = offer.templateId == "mega-booster-pack" ? "X{0}\nVALUE" : "X{0} VALUE";
            }


            UpdateText("DiscountText", string.Format(discountFormat, discount));
        }
    }
}
