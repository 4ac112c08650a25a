/*
 * Implements a special ability that destroys the row and column crossing one chosen position. The
 * chosen point goes in first, followed by the row and column points from the board, and all of
 * them go to logic.DestroyMatches as one ability combo centered on that point.
 */
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class CrossAttack : SpecialAbility
    {
        public CrossAttack(PlayerControl player) : base(player, 1)
        {
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

            var positions = new List<Point> {Positions[0]};
            positions.AddRange(logic.Board.GetRow(Positions[0], false, true));
            positions.AddRange(logic.Board.GetColumn(Positions[0], false, true));

            logic.DestroyMatches(new Models.ComboModel(ComboType.Ability, positions, Positions[0],
                SpecialAbilityType.CrossAttack));
        }

        /// <summary>
        /// Only slots that can take part in matches may be chosen, and the base class must also
        /// accept the position.
        /// </summary>
        public override bool FillPosition(GameLogic logic, Point position)
        {
            return logic.Board[position].CanParticipateInMatches() && base.FillPosition(logic, position);
        }
    }
}
