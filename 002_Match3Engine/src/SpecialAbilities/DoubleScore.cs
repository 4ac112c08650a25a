/*
 * Declares a passive special ability with a move scope whose use is delayed. Use runs the base
 * step and then hands the ability to logic.PerformPassiveAbility.
 */
using Match3Engine.Data;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class DoubleScore : SpecialAbility
    {
        public DoubleScore(PlayerControl player) : base(player, 0)
        {
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);
            logic.PerformPassiveAbility(this);
        }

        public override bool IsPassiveAbility
        {
            get { return true; }
        }

        public override bool DelayUse
        {
            get { return true; }
        }

        public override PassiveAbilityScope Scope
        {
            get { return PassiveAbilityScope.Move; }
        }
    }
}
