/*
 * Declares a one-position special ability whose Use runs only the base-class step.
 */
using Match3Engine.Data;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class Shake : SpecialAbility
    {
        public Shake(PlayerControl player) : base(player, 1)
        {
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);
        }
    }
}
