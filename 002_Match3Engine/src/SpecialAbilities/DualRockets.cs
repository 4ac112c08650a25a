/*
 * Implements a special ability that destroys a plus-shaped area around a randomly chosen center,
 * both as a delayed destruction and as an immediate one.
 */
using Match3Engine.Data;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class DualRockets : SpecialAbility
    {
        public DualRockets(PlayerControl player) : base(player, 0)
        {
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);
            logic.AddDelayedDestruction(GetPositions(logic));
            logic.DestroyMatches(GetPositions(logic));
        }

        /// <summary>
        /// Each call draws its own random center, with both coordinates starting at 1, and builds
        /// the plus around it as an ability combo.
        /// </summary>
        private Models.ComboModel GetPositions(GameLogic logic)
        {
            var x = logic.Random.Range(1, logic.Board.Columns - 1);
            var y = logic.Random.Range(1, logic.Board.Rows - 1);
            var positions = logic.Board.GetPlus(new Point(x, y), true, true);
            return new Models.ComboModel(ComboType.Ability, positions, new Point(x, y),
                SpecialAbilityType.DualRockets);
        }
    }
}
