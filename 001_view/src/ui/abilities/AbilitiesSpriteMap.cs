using System;
using System.Collections.Generic;
using controls;
using Match3Engine.Data;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ui.abilities
{
    public class AbilitiesSpriteMap
    {
        private const string PATH_NORMAL = "images/boosters/boosters";

        private static Dictionary<SpecialAbilityType, string> abilitySpriteNames = new Dictionary<SpecialAbilityType, string>
        {
            {SpecialAbilityType.BucketBomb, "nuke icon"}, //nuke icon Normal
            {SpecialAbilityType.ManualBooster, "special delivery icon"}, //special delivery icon Normal
            {SpecialAbilityType.ShuffleBoosterTypeB, "magic wand icon"}, //magic wand icon Normal
            {SpecialAbilityType.CrossInEachRow, "cross icon"}, //cross icon Normal
            {SpecialAbilityType.Detonator, "detonator icon"}, //detonator icon Normal
            {SpecialAbilityType.MoveBonusToEnd, "firecracker icon"}, //firecracker icon Normal
            {SpecialAbilityType.ManualBoosterRefill, "special delivery icon"}, //special delivery icon Normal
            {SpecialAbilityType.PerfectWand, "magic hat icon"}, //magic hat icon Normal
            {SpecialAbilityType.Fountain, "bucket icon"}, //bucket icon Normal
            {SpecialAbilityType.DelayedSpecialAbility, "awl icon"}, //awl
            {SpecialAbilityType.TurnOnWater, "duckie icon"}, //duckie Normal
            {SpecialAbilityType.ExplodingPyramids, "nuke icon"}, //nuke icon Normal
            {SpecialAbilityType.HalfUfo, "ufo icon"}, //ufo Normal
            {SpecialAbilityType.Nuke, "nuke icon"}, //nuke icon Normal
            {SpecialAbilityType.Balloons, "balloon icon"}, //balloon icon Normal
            {SpecialAbilityType.Dragon, "dragon icon"}, //dragon icon Normal
            {SpecialAbilityType.DiscoInferno, "disco icon"}, // disco icon Normal
            {SpecialAbilityType.Mitosis, "virus icon"}, //virus icon Normal
            {SpecialAbilityType.HighVoltage, "high voltage icon"} // high voltage icon Normal
        };
        
        private static Dictionary<string, Sprite> spriteMap;

        public static Sprite GetAbilitySprite(SpecialAbilityType type, bool withShadow = true)
        {
            if (spriteMap == null) CreateMap();
            
            if (abilitySpriteNames.ContainsKey(type))
            {
                string suffix = withShadow ? string.Empty : " noShade";
                return spriteMap[abilitySpriteNames[type]+suffix];
            }

            return null;
        }

        private static void CreateMap()
        {
            spriteMap = new Dictionary<string, Sprite>();
            Sprite[] sprites = Resources.LoadAll<Sprite>(PATH_NORMAL);
            foreach (var sprite in sprites)
            {
                foreach (var samplePath in abilitySpriteNames.Values)
                {
                    if (sprite.name.IndexOf(samplePath) != -1)
                    {
                        spriteMap.Add(sprite.name, sprite);
                        break;
                    }
                }
            }
        }
    }
}
