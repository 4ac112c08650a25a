/*
 * Implements a one-position special ability that destroys every slot that matches the chosen slot.
 */
using Match3Engine.Data;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class Magic : SpecialAbility
    {
        public Magic(PlayerControl player) : base(player, 1)
        {
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);
            var targetSlot = logic.Board[Positions[0]];
            logic.DestroyMatches(
                new Models.ComboModel(ComboType.Ability, logic.Board.Where(slot => slot.MatchesWithSlot(targetSlot)),
                    Positions[0], SpecialAbilityType.Magic));
        }

        /// <summary>
        /// The chosen slot must be able to take part in matches, have no second color (color2 of
        /// None) and be accepted by the base class.
        /// </summary>
        public override bool FillPosition(GameLogic logic, Point position)
        {
            return logic.Board[position].CanParticipateInMatches() &&
                   logic.Board[position].color2 == SlotColor.None &&
                   base.FillPosition(logic, position);
        }
    }
}
