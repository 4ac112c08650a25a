using System;
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;

namespace utils
{
    /// <summary>
    /// The colours the board shows. The local player always sees their own pieces blue and the opponent's red:
    /// when the game gives them other colours, Replace maps them.
    /// </summary>
    public static class GameColors
    {
        private static readonly Color LEFT_PLAYER_COLOR = Helpers.FromHexRGBA(0x1F73ECFF);
        private static readonly Color RIGHT_PLAYER_COLOR = Helpers.FromHexRGBA(0xF1104AFF);

        private static readonly Dictionary<SlotColor, SlotColor> replacements = new Dictionary<SlotColor, SlotColor>();

        /// <summary>Back to the game's own colours.</summary>
        public static void Init()
        {
            replacements.Clear();
        }

        /// <summary>Shows the local player's colour as blue and the opponent's as red.</summary>
        public static void Replace(SlotColor localPlayerColor, SlotColor opponentColor)
        {
            Init();
            if (localPlayerColor == SlotColor.Blue && opponentColor == SlotColor.Red)
            {
                return;
            }
            replacements[localPlayerColor] = SlotColor.Blue;
            replacements[opponentColor] = SlotColor.Red;
            if (localPlayerColor != SlotColor.Red && opponentColor != SlotColor.Red)
            {
                replacements[SlotColor.Red] = localPlayerColor != SlotColor.Blue ? localPlayerColor : opponentColor;
            }
            if (localPlayerColor != SlotColor.Blue && opponentColor != SlotColor.Blue)
            {
                replacements[SlotColor.Blue] = opponentColor != SlotColor.Red ? opponentColor : localPlayerColor;
            }
        }

        /// <summary>The colour a piece of the game's colour is shown in.</summary>
        public static SlotColor GetSlotColor(this SlotColor color)
        {
            SlotColor shown;
            return replacements.TryGetValue(color, out shown) ? shown : color;
        }

        public static Color GetAbilityColor(bool isLeft)
        {
            return isLeft ? LEFT_PLAYER_COLOR : RIGHT_PLAYER_COLOR;
        }

        /// <summary>The prefab of a piece: its special kind, or the normal piece of its (shown) colour.</summary>
        public static PrefabTypes.Slots GetPrefabType(SlotModel slot, bool replaceColor)
        {
            switch (slot.value)
            {
                case SlotValueType.Column:
                    return PrefabTypes.Slots.Column;
                case SlotValueType.Row:
                    return PrefabTypes.Slots.Row;
                case SlotValueType.Bomb:
                    return PrefabTypes.Slots.Bomb;
                case SlotValueType.Fireworks:
                    return PrefabTypes.Slots.Lightning;
                case SlotValueType.Cross:
                    return PrefabTypes.Slots.Cross;
            }

            var color = replaceColor ? GetSlotColor(slot.color) : slot.color;
            PrefabTypes.Slots prefabType;
            return Enum.TryParse("Normal_" + color, out prefabType) ? prefabType : PrefabTypes.Slots.Cell;
        }
    }
}
