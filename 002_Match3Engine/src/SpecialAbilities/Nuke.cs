/*
 * Implements a special ability that destroys the five columns with x from 1 to 5, with (3,3) as
 * the combo's center.
 */
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class Nuke : SpecialAbility
    {
        public Nuke(PlayerControl player) : base(player, 0)
        {
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

            var positions = new List<Point>();
            positions.AddRange(logic.Board.GetColumn(new Point(1, 3), true, true));
            positions.AddRange(logic.Board.GetColumn(new Point(2, 3), true, true));
            positions.AddRange(logic.Board.GetColumn(new Point(3, 3), true, true));
            positions.AddRange(logic.Board.GetColumn(new Point(4, 3), true, true));
            positions.AddRange(logic.Board.GetColumn(new Point(5, 3), true, true));
            // Distinct keeps any point that shows up more than once in the combined column lists
            // to a single entry.
            positions = positions.Distinct().ToList();

            logic.DestroyMatches(new Models.ComboModel(ComboType.Ability, positions, new Point(3, 3),
                SpecialAbilityType.Nuke));
        }
    }
}
