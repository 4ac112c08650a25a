/*
 * Resolves sprites for board pieces from the sprites loaded under one resources folder, keyed by
 * sprite name. The static constructor fills that lookup once, and every query then builds a name
 * of the form "gem_..." and reads it from the lookup. GetSprite builds the name from a color and a
 * piece type using the two name tables. GetSpriteByID builds it from a string id and falls back to
 * a fixed default sprite when the id or the built name is unknown.
 */
using System.Collections.Generic;
using Match3Engine.Data;
using utils;
using UnityEngine;

namespace services
{
    public class GemsSpriteMap
    {
        const string PATH_NORMAL = "images/UI/UI";
        static Sprite[] sprites;

        /// <summary>
        /// Keyed by the loaded sprites' own names, so lookups only work for names that exist
        /// exactly as built below.
        /// </summary>
        static Dictionary<string, Sprite> spriteMap;
        /// <summary>
        /// Maps a piece type or id to the base part of a sprite name, and several keys share one
        /// base, e.g. Cross uses "column" and Star uses "bomb".
        /// </summary>
        static Dictionary<string, string> namesMap = new Dictionary<string, string>() {
            { "Column", "column"},
            { "Row", "row"},
            { "Bomb", "bomb"},
            { "Fireworks", "lightning"},
            { "Cross", "column"},
            { "Star", "bomb"},
            { "BombColumn", "bomb"},
        	{ "BombRow", "bomb"},
            { "FourthOfJuly", "lightning"},
            { "FireworksBomb"  , "lightning"},
            { "FireworksRow"  , "lightning"},
            { "FireworksColumn"  , "lightning"},
            { "FrozenBack"      , "frozen_back"},
            { "FrozenFront"      , "frozen_front"},
            { "FrozenCrack"      , "frozen_cracked"},

            { "RedWanted", "rhombus_wanted"},
            { "BlueWanted", "star_wanted"},
            { "GreenWanted", "triangle_wanted"},
            { "YellowWanted", "hexagon_wanted"},
            { "TurquoiseWanted", "diamond_wanted"},
            { "PurpleWanted", "circle_wanted"},
            { "Moustache", "moustache_wanted"},
            { "HatFront", "hat_front_wanted"},
            { "HatBack", "hat_back_wanted"},
            { "ChestClose", "pirates_chest_close"},
            { "ChestOpen", "pirates_chest_open"},
            { "RedPinata", "pinata_red"},
            { "BluePinata", "pinata_blue"},
            { "GreenPinata", "pinata_green"},
            { "YellowPinata", "pinata_yellow"},
            { "TurquoisePinata", "pinata_turquoise"},
            { "PurplePinata", "pinata_purple"},
            { "GreenChili", "triangle_chili"},
            { "YellowChili", "hexagon_chili"},
            { "TurquoiseChili", "diamond_chili"},
            { "JellyBean", "jelly_bean" },
            { "FireworkRocket", "firework_rocket" },
            { "ColorCrystal", "color_crystal" }

        };
        /// <summary>
        /// Base sprite names for plain pieces, keyed by color; GetSprite reads it only for
        /// SlotValueType.Normal.
        /// </summary>
        static Dictionary<SlotColor, string> normalTilesSpriteNames = new Dictionary<SlotColor, string>() {
            {SlotColor.Green,  "star"},
            {SlotColor.Red,    "rhombus"},
            {SlotColor.Yellow, "triangle"},
            {SlotColor.Blue,   "diamond"},
            {SlotColor.Purple, "hexagon"},
            {SlotColor.Orange, "circle"},
            {SlotColor.White, "hexagon_white"}

        };

        static GemsSpriteMap()
        {
            PopulateSprites();
        }
        /// <summary>
        /// Rebuilds the lookup from scratch on each call; Dictionary.Add throws if two loaded
        /// sprites share a name.
        /// </summary>
        public static void PopulateSprites()
        {
            spriteMap = new Dictionary<string, Sprite>();
            foreach (var sprite in Resources.LoadAll<Sprite>(PATH_NORMAL))
            {
                spriteMap.Add(sprite.name, sprite);
            }
        }

        /// <summary>
        /// Returns null for None or Empty colors; otherwise a missing key in either name table or
        /// in the sprite lookup throws KeyNotFoundException rather than falling back.
        /// </summary>
        public static Sprite GetSprite(SlotColor slotColor, SlotValueType slotType)
        {
            if (slotColor == SlotColor.None || slotColor == SlotColor.Empty) return null;

            string spriteName = string.Empty;
            if (slotType == SlotValueType.Normal)
            {
                // Plain pieces carry no type part, e.g. a color mapped to "star" gives "gem_star".
                spriteName = string.Format("gem_{0}", normalTilesSpriteNames[slotColor.GetSlotColor()]);
            }
            else
            {
                // Special pieces add the type part and the lowercased color, e.g. Column with Blue
                // gives "gem_column_blue".
                spriteName = string.Format("gem_{0}_{1}", namesMap[slotType.ToString()], slotColor.GetSlotColor().ToString().ToLower());
            }

            return spriteMap[spriteName];
        }

        public static Sprite GetSpriteByID(string id, string addition = null)
        {
            Sprite sprite = null;
            //เช็ค mapping ก่อน
            if (namesMap.ContainsKey(id))
            {
                string gemName = namesMap[id];
                // The addition is appended with no separator, and a null addition adds nothing,
                // e.g. id "Bomb" with addition "_red" gives "gem_bomb_red", and with no addition
                // gives "gem_bomb".
                string gemWithAdditionName = string.Format("gem_{0}{1}", gemName, addition);
                if (spriteMap.ContainsKey(gemWithAdditionName)) //เช็คซ้ำว่ามีรูปไหม
                {
                    sprite = spriteMap[gemWithAdditionName];
                }
                else
                {
                    //ถ้าเช็คซ้ำแล้วไม่มีรูปให้ใช้ default    
                    sprite = spriteMap["gem_row_blue"];
                }
            }
            else
            {
                //มี slotId ที่ไม่รู้ ให้ใช้ default
                sprite = spriteMap["gem_row_blue"];
            }
            return sprite;
        }
    }
}
