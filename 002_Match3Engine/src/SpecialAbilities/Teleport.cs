/*
 * Implements a two-position special ability that swaps the slots at its two picks through one
 * conversion. Each slot is converted into the other's position with ConvertType.Both, and no
 * completion callback is passed.
 */
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class Teleport : SpecialAbility
    {
        public Teleport(PlayerControl player) : base(player, 2)
        {
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

            var firstSlot = logic.Board[Positions[0]];
            var secondSlot = logic.Board[Positions[1]];

            var toConvert = new List<Models.ConvertSlotModel>
            {
                new Models.ConvertSlotModel(firstSlot, Positions[1], ConvertType.Both),
                new Models.ConvertSlotModel(secondSlot, Positions[0], ConvertType.Both)
            };

            logic.ConvertSlots(new Models.ConversionModel(toConvert, Models.ConversionOrigin.AbilityActivated,
                SpecialAbilityType.Teleport));
        }
    }
}
