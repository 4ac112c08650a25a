/*
 * Static lookup of store sprites loaded from one Resources folder: coin-pack icons keyed by
 * StoreItem.ItemType through a fixed name table, and special-offer background and title sprites
 * keyed by name. The static constructor fills both maps on first use, and PopulateSprites can be
 * called again to rebuild them. Special-offer lookups build a name from a day string and fall back
 * to the sunday sprite when that name is missing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace view.store
{
    public class StoreSpritesMap
    {
        const string PATH_NORMAL = "images/matchEnd/matchEndNew";
        private static Dictionary<StoreItem.ItemType, Sprite> spriteMap;
        private static Dictionary<string, Sprite> specialOffersMap;
        /// <summary>
        /// Sprite asset names that map to item types; sprites with any other name stay out of
        /// spriteMap.
        /// </summary>
        private static Dictionary<string, StoreItem.ItemType> typeToNameMap = new Dictionary<string, StoreItem.ItemType>() {
            {"store_icon_coins_1", StoreItem.ItemType.Stack},
            {"store_icon_coins_2", StoreItem.ItemType.Sack},
            {"store_icon_coins_3", StoreItem.ItemType.Case},
            {"store_icon_coins_4", StoreItem.ItemType.Wheelbarrow},
            {"store_icon_coins_5", StoreItem.ItemType.Truckload},
            {"store_icon_coins_6", StoreItem.ItemType.Mountain}
        };

        static StoreSpritesMap() {
            PopulateSprites();
        }

        public static void PopulateSprites()
        {
            specialOffersMap = new Dictionary<string, Sprite>();
            spriteMap = new Dictionary<StoreItem.ItemType, Sprite>();
            Sprite[] sprites = Resources.LoadAll<Sprite>(PATH_NORMAL);
            foreach (Sprite sprite in sprites)
            {
                if (typeToNameMap.ContainsKey(sprite.name)){
                    // Add throws if two loaded sprites map to the same type.
                    spriteMap.Add(typeToNameMap[sprite.name], sprite);
                }

                // Matching is by substring, so any sprite whose name contains -box or -topic
                // enters the offer map, and later duplicates overwrite earlier ones.
                if (sprite.name.Contains("-box") || sprite.name.Contains("-topic"))
                {
                    specialOffersMap[sprite.name] = sprite;
                }
            }
        }

        public static Sprite GetStoreSpecialOfferBg(string day)
        {
            string spriteName = $"Store special offer-store-sp-{day}-box";
            if (specialOffersMap.ContainsKey(spriteName))
            {
                return specialOffersMap[spriteName];
            }
            // An unknown day falls back to the sunday box, and that key must exist or the indexer
            // throws KeyNotFoundException.
            return specialOffersMap["Store special offer-store-sp-sunday-box"]; 
        }

        public static Sprite GetStoreSpecialOfferTitle(string day)
        {
            string spriteName = $"Store special offer-store-sp-{day}-topic";
            if (specialOffersMap.ContainsKey(spriteName))
            {
                return specialOffersMap[spriteName];
            }
            return specialOffersMap["Store special offer-store-sp-sunday-topic"];
        }

        public static Sprite GetSprite(StoreItem.ItemType itemType)
        {
            // Both the log and the return throw KeyNotFoundException for a type with no loaded
            // sprite.
            Debug.LogWarning(itemType + "," + spriteMap[itemType]);
            return spriteMap[itemType];
        }

    }
}
