/*
 * Describes one special offer: its prices, display flags, expiry, slot and the products it grants.
 * The product-type properties filter products on every read, and Clone yields a copy with its own
 * product list filled with cloned entries.
 */
using Match3Engine.Data;
using System.Collections.Generic;

namespace Match3Engine.Models
{
	public class SpecialOfferData
	{
        public string offerId;
        public string appStoreProductId;
        public int coinPrice;
        public float dollarPrice;
        public bool showCoinIcon;
        public bool addCoinsSuffix;
        public List<SpecialOfferProductData> products;
        public int discount;
        public int expiry;
        public string offerText;
        public string templateId;
        public SpecialOfferSlot slot;
        public bool purchased;

        public List<SpecialOfferProductData> boosters { get { return products.FindAll(product => product.productType == SpecialOfferProductType.Booster); } }
        public List<SpecialOfferProductData> chests { get { return products.FindAll(product => product.productType == SpecialOfferProductType.Chest); } }
        /// <summary>
        /// Find returns only the first coins product, or null if there is none.
        /// </summary>
        public SpecialOfferProductData coins { get { return products.Find(product => product.productType == SpecialOfferProductType.Coins); } }
        public List<SpecialOfferProductData> outfitParts { get { return products.FindAll(product => product.productType == SpecialOfferProductType.OutfitPart); } }
        public List<SpecialOfferProductData> outfits { get { return products.FindAll(product => product.productType == SpecialOfferProductType.Outfit); } }
        public List<SpecialOfferProductData> tickets { get { return products.FindAll(product => product.productType == SpecialOfferProductType.Ticket); } }
        public bool isDiamondBoosterOffer
        {
            get
            {
                // True only when the offer has exactly one product, that product is a booster, and
                // the booster's config reports rarity 3. Because && short-circuits, the config
                // lookup runs only when the first two checks pass.
                return products.Count == 1 && boosters.Count == 1 && SpecialAbility.GetConfigModel (boosters [0].boosterType).rarity == 3;
            }
        }

        public SpecialOfferData Clone()
        {
            // MemberwiseClone copies every field, so without the next line the clone would share
            // the same products list object.
            SpecialOfferData clone = this.MemberwiseClone() as SpecialOfferData;
            clone.products = new List<SpecialOfferProductData>();
            foreach (SpecialOfferProductData product in products)
                clone.products.Add (product.Clone ());
            return clone;
        }
    }
}
