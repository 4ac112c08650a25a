/*
 * Maps a VIP level from 0 to 5 to a display name and a profile icon sprite, both looked up by the
 * level index.
 */
using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;
using System.Linq;
using Sprite = UnityEngine.Sprite;

namespace services
{
    public class VipSprites
    {
        static List<Sprite> sprites = null;
        
        static List<string> names = new List<string>()
        {
            "Bronze",
            "Silver",
            "Gold",
            "Ruby",
            "Diamond",
            "Black"
        };

        static List<string> paths = new List<string>()
        {
            "bronze",
            "silver",
            "gold",
            "ruby",
            "diamond",
            "black"
        };
        
        public static Sprite GetSprite(int level)
        {
            if (sprites == null)
            {
                // The profile sprite sheet is loaded on the first call and cached for later
                // lookups.
                sprites = Resources.LoadAll<Sprite>("images/Profile/Profile").ToList();
            }
    
            // Level 2 looks for "vip_icon_gold" and returns null if no sprite has that name; a
            // level outside 0–5 throws from the list indexer.
            return sprites.Find(sprite => sprite.name == string.Format("vip_icon_{0}", paths[level]));
        }

        public static string GetName(int level)
        {
            return names[level];
        }

    }
}
