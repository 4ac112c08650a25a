/*
 * Implements a special ability that destroys two whole rows, the rows through the fixed points
 * (3,6) and (3,5), with (3,6) as the combo's center.
 */
using System.Collections.Generic;
using Match3Engine.Data;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class Grind : SpecialAbility
    {
        public Grind(PlayerControl player) : base(player, 0)
        {
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

            var positions = new List<Point>();
            positions.AddRange(logic.Board.GetRow(new Point(3, 6), true, true));
            positions.AddRange(logic.Board.GetRow(new Point(3, 5), true, true));

            logic.DestroyMatches(new Models.ComboModel(ComboType.Ability, positions, new Point(3, 6),
                SpecialAbilityType.Grind));
        }
    }
}
