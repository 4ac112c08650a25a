/*
 * Describes a batch of slot conversions, what caused the batch and where it came from. Each
 * ConvertSlotModel pairs a target SlotModel with a board position and a ConvertType.
 * ConversionModel holds the list and an origin, plus either a special-ability identity or a
 * board-ability identity and an optional completion callback.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    [Serializable]
    public class ConvertSlotModel
    {
        public SlotModel target;
        public Point position;
        public ConvertType type;

        public ConvertSlotModel(SlotModel target, Point position, ConvertType type = ConvertType.Both)
        {
            this.target = target;
            this.position = position;
            this.type = type;
        }
    }

    [Serializable]
    public class ConversionModel
    {
        public List<ConvertSlotModel> conversions;
        public ConversionOrigin origin;
        public SpecialAbilityType abilityType;
        public BoardAbilityType boardAbilityType;
        public SpecialAbility ability;
        public BoardAbility boardAbility;
        public Action doneCallback;

        /// <summary>
        /// Special-ability form; boardAbilityType and boardAbility keep their default values.
        /// </summary>
        public ConversionModel(List<ConvertSlotModel> conversions, ConversionOrigin origin, SpecialAbilityType abilityType = SpecialAbilityType.None, Action doneCallback = null, SpecialAbility ability = null) 
        {
            this.conversions = conversions;
            this.origin = origin;
            this.abilityType = abilityType;
            this.doneCallback = doneCallback;
            this.ability = ability;
        }

        /// <summary>
        /// Board-ability form, picked by overload resolution when a BoardAbilityType is passed;
        /// abilityType and ability keep their default values, so ability stays null.
        /// </summary>
        public ConversionModel(List<ConvertSlotModel> conversions, ConversionOrigin origin, BoardAbilityType abilityType, Action doneCallback = null, BoardAbility boardAbility = null) 
        {
            this.conversions = conversions;
            this.origin = origin;
            this.boardAbilityType = abilityType;
            this.doneCallback = doneCallback;
            this.boardAbility = boardAbility;
        }
    }
}
