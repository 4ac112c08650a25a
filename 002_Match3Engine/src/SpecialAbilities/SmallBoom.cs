/*
 * Implements a special ability that destroys a plus-shaped area around a random center, with both
 * coordinates starting at 1.
 */
using Match3Engine.Data;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class SmallBoom : SpecialAbility
    {
        public SmallBoom(PlayerControl player) : base(player, 0)
        {
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

            var x = logic.Random.Range(1, logic.Board.Columns - 1);
            var y = logic.Random.Range(1, logic.Board.Rows - 1);
            var positions = logic.Board.GetPlus(new Point(x, y), true, true);
            logic.DestroyMatches(new Models.ComboModel(ComboType.Ability, positions, new Point(x, y),
                SpecialAbilityType.SmallBoom));
        }
    }
}
