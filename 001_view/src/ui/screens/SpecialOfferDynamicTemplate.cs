/*
 * A template that builds its product list at runtime instead of using fixed texts. Set clones a
 * hidden chest or card item template for each product under "Items" and fills it, chooses a
 * discount badge and applies the purchased state. AddNewProductToItems adds every clone to both
 * activeItems and productItems, and the next Set destroys the old clones, so calling Set again
 * replaces the list. PlayAnimation pops the items in one after another, and PlayPurchaseAnimation
 * switches to the purchased look. Both tag their tweens "special_offer_animation" and kill earlier
 * ones first.
 */
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using controls;
using services;
using utils;
using view.chests;
using view.effects;

namespace ui.screens
{
    public class SpecialOfferDynamicTemplate : SpecialOfferBaseTemplate
    {
        Transform plus1;
        Transform plus2;

        /// <summary>
        /// activeItems are the items that get hidden and animated; productItems are the items
        /// destroyed on the next Set. Both get the same entries.
        /// </summary>
        List<Transform> activeItems;
        List<Transform> productItems;
        public override void Set(SpecialOfferData offer)
        {
            // Stops any pop-in still running before the items it animates are destroyed and
            // rebuilt.
            DOTween.Kill("special_offer_animation");
            base.Set(offer);

            activeItems = new List<Transform>();

            if (productItems != null)
            {
                foreach (var productItem in productItems)
                {
                    UnityEngine.Object.Destroy(productItem.gameObject);
                }
            }

            productItems = new List<Transform>();
            

            var chestPrefab = this.transform.Find("ItemTemplates/Chest");
            var cardProductPrefab = this.transform.Find("ItemTemplates/CardProduct");

            var itemsContainer = this.transform.Find("Items").GetComponent<Image>();

            StoreItemData itemData = Configurations.general.store.GetItemData(offer.appStoreProductId);

            foreach (SpecialOfferProductData specialOfferProduct in offer.products)
            {
                Transform newProduct;

                // A Chest product uses the chest item template. Every other product type uses the
                // card template.
                if(specialOfferProduct.productType == SpecialOfferProductType.Chest){
                    newProduct = Transform.Instantiate(chestPrefab);
                }
                else{
                    newProduct = Transform.Instantiate(cardProductPrefab);
                }
                AddNewProductToItems(newProduct);

                if(specialOfferProduct.productType == SpecialOfferProductType.Chest){
                    InitChest(newProduct, specialOfferProduct.chestTier);
                }
                else{
                    InitCard(newProduct, specialOfferProduct);
                }
            }

            // The badge is chosen in order: a positive discount shows "N% Off", then offerText if
            // present, and otherwise "Hot!".
            if (offer.discount > 0){
                UpdateText("DiscountText", String.Format("{0}% Off", offer.discount));
            }
            else if(offer.offerText != null){
                UpdateText("DiscountText", offer.offerText);
            }
            else{
                UpdateText("DiscountText", "Hot!");
            }

            SetPurchasedState();
        }

        void AddNewProductToItems(Transform product){
            product.gameObject.SetActive(true);
            product.SetParent(this.transform.Find("Items"));
            product.localScale = Vector3.one;
            product.localPosition = Vector3.zero;
            // The sibling index is the count before adding, so items appear in the same order as
            // offer.products.
            product.SetSiblingIndex(activeItems.Count);
            activeItems.Add(product);
            productItems.Add(product);
        }

        void InitCard(Transform cardContainer, SpecialOfferProductData productData)
        {
            var cardPlace = cardContainer.Find("CardPlace");
            // Always passed as true to Show below.
            bool purchased = true;
            ItemCard itemCard = null;

            // Only Booster, SkinParts and TournamentTicket products get a card. Each one adds its
            // card component to a fresh ItemCard prefab instance.
            if (productData.productType == SpecialOfferProductType.Booster){
                itemCard = PrefabManager.GetPrefab(utils.PrefabTypes.UI.ItemCard).AddComponent<AbilityCard>();
                (itemCard as AbilityCard).Init(productData.boosterType, null);
                cardContainer.Find("Text").GetComponent<TMPro.TMP_Text>().text = string.Empty;
            }

            if(productData.productType == SpecialOfferProductType.SkinParts){
                itemCard = PrefabManager.GetPrefab(utils.PrefabTypes.UI.ItemCard).AddComponent<SkinPartCard>();
                SkinPartCard skinPartCard = itemCard as SkinPartCard;
                skinPartCard.Init(productData.outfitId);

                UserState userState = MainUser.Instance.GetUserState();
                // A missing skin part entry counts as 0 parts owned.
                int currentPartAmount = userState.skinParts.ContainsKey(productData.outfitId) ? userState.skinParts[productData.outfitId] : 0;

                // For example, an outfit of 10 parts with 7 owned and 3 in the offer gives 10 <=
                // 10, so the hint is shown.
                bool completesOutfit = skinPartCard.skinModel.partsAmount <= productData.amount + currentPartAmount;

                string text = "Outfit Cards";

                if(completesOutfit){
                    text += "\n<size=34>Will complete outfit</size>";
                }

                cardContainer.Find("Text").GetComponent<TMPro.TMP_Text>().text = text;
            }

            if (productData.productType == SpecialOfferProductType.TournamentTicket)
            {
                itemCard = PrefabManager.GetPrefab(utils.PrefabTypes.UI.ItemCard).AddComponent<TournamentTicketCard>();
                (itemCard as TournamentTicketCard).Init(productData.ticketType);
                cardContainer.Find("Text").GetComponent<TMPro.TMP_Text>().text ="Tournament Ticket";
            }

            itemCard.transform.SetParent(cardPlace);
            itemCard.transform.localPosition = Vector3.zero;
            // The card is reset to the centre of CardPlace with no rotation and enlarged to 1.4
            // times its size.
            itemCard.transform.localScale = Vector3.one * 1.4f;
            itemCard.transform.localEulerAngles = Vector3.zero;

            itemCard.Show(false, purchased, productData.amount, productData.productType == SpecialOfferProductType.Booster);
            itemCard.ShowInfoButton();
        }

        void InitChest(Transform chest,  ChestTier chestTier)
        {
            // Uses the first configured tier model that matches the product's tier.
            ChestTierModel chestTierModel = Configurations.general.chestTiers.Find(chestTierModel => chestTierModel.tier == chestTier);
            var chestImagesContainer = chest.Find("Images");

            foreach(Transform chestImage in chestImagesContainer)
            {
                // Shows only the image child whose name equals the tier's enum name.
                chestImage.gameObject.SetActive(chestImage.gameObject.name == chestTier.ToString());
            }

            // The label is the tier name with "Gold", "Silver" and "Bronze" removed, followed by "
            // Box".
            chest.GetComponentInChildren<TMPro.TMP_Text>().text = chestTierModel.tier.ToString().Replace("Gold", string.Empty).Replace("Silver", string.Empty).Replace("Bronze", string.Empty) + " Box";
        }

        public void HideActiveItems()
        {
            for(int i = 0 ; i < activeItems.Count; i ++)
            {
                activeItems[i].gameObject.SetActive(false);
            }
        }

        public void PlayAnimation(){

            // A purchased offer shows its items without the pop-in.
            if(offer.purchased){
                return;
            }

            DOTween.Kill("special_offer_animation");
            for (int i = 0 ; i < activeItems.Count; i ++)
            {
                // The current scale is stored as the target before zeroing it, so each item grows
                // back to its laid-out size.
                Vector3 targetScale = activeItems[i].localScale;

                activeItems[i].localScale = Vector3.zero;
                activeItems[i].gameObject.SetActive(true);

                var targetSequence = DOTween.Sequence();

                // Item i scales up from 0.6 + 0.15·i s, and its sparks and sound fire 0.1 s
                // earlier. For example, the third item (i = 2) sparks at 0.8 s and starts growing
                // at 0.9 s.
                targetSequence.Insert(0.6f + i * 0.15f, activeItems[i].DOScale(targetScale, 0.4f).SetEase(Ease.OutBack));
                var ps = view.effects.OnScreenEffects.GenericSparksParticles();

                Transform targetItem = activeItems[i];
                targetSequence.InsertCallback(0.5f + i * 0.15f, () =>
                {
                    ps.transform.position = targetItem.position;
                    ps.Play();
                    SoundsManager.PlaySound(SFX.SFX_ACADEMY_PROGRESS_POPCORN, 0.0f, 0.9f);
                });

                targetSequence.SetId("special_offer_animation");

                // Each spark system is destroyed 4 s later, whether or not its callback ran.
                UnityEngine.Object.Destroy(ps.gameObject, 4f);
            }
        }

        public void SetPurchasedState(){
            // The button is interactable only while the offer is unpurchased. The "PurchasedState"
            // overlay is shown once it is purchased.
            ToggleBuyButton(!offer.purchased);

            this.transform.Find("PurchasedState").gameObject.SetActive(offer.purchased);
        }

        public override void ToggleBuyButton(bool intractable)
        {
            base.ToggleBuyButton(intractable);
            // The HSV effect is on whenever the button is disabled or the offer is purchased, and
            // off otherwise.
            this.transform.Find("BuyButton/Image").GetComponent<_2dxFX_HSV>().enabled = !intractable || offer.purchased;
        }

        public void PlayPurchaseAnimation(bool forcePurchased = false){
            DOTween.Kill("special_offer_animation");
            if(forcePurchased){
                // Marks the offer data itself as purchased, so SetPurchasedState and any later
                // PlayAnimation treat it as bought.
                this.offer.purchased = true;
            }
            SetPurchasedState();
            var ps = view.effects.OnScreenEffects.GenericSparksParticles();


            DOVirtual.DelayedCall(0.2f, () => {
                // Sparks and sound play at the template's centre 0.2 s later, and the system is
                // destroyed after 4 s.
                ps.transform.position = this.transform.position;
                ps.Play();
                SoundsManager.PlaySound(SFX.SFX_ACADEMY_PROGRESS_POPCORN, 0.0f, 0.9f);
            });

            UnityEngine.Object.Destroy(ps.gameObject, 4f);
        }

        public override Vector3 GetCoinsPosition()
        {
            // Coin particles from this template start at the world origin.
            return Vector3.zero;
        }
    }
}
