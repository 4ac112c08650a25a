/*
 * Color bomb ability: makes the slot at the first chosen position a Bomb special, then destroys
 * the slots GetPlus returns for it as one ability combo.
 */
using System;

using Match3Engine.Data;
using Match3Engine.Models;

namespace Match3Engine.SpecialAbilities
{
    [Serializable]
    public class ColorBomb : SpecialAbility
    {
        public ColorBomb(PlayerControl player) : base(player, 1)
        {

        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);
            
            // Converted before DestroyMatches so the new special can travel with the combo;
            // Positions needs at least one entry.
            SlotModel specialValueCreated = logic.Board[Positions[0]].ToSpecial(Data.SlotValueType.Bomb);

            ComboModel combo = new ComboModel(ComboType.Ability, 
                                              logic.Board.GetPlus(Positions[0], true, true),
                                              Positions[0], 
                                              SpecialAbilityType.ColorBomb);
            combo.specialValueCreated = specialValueCreated;

            logic.DestroyMatches(combo);
        }
    }
}
