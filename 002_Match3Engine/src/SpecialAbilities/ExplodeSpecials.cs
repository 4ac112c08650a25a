/*
 * Implements a special ability that explodes every slot that is both special and explodes when
 * hit. Availability and Use both run the same board query.
 */
using System.Linq;
using Match3Engine.Data;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class ExplodeSpecials : SpecialAbility
    {
        public ExplodeSpecials(PlayerControl player) : base(player, 0)
        {
        }

        public override bool CheckAvailability(GameLogic logic)
        {
            //we can use this ability only if we have special slots on board
            return logic.Board.Where(slot => slot.IsSpecial && slot.IsExplodeOnHit).Count > 0;
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

            var specialPoints = logic.Board.Where(slot => slot.IsSpecial && slot.IsExplodeOnHit);
            // The first found slot serves as the combo's origin; if none are found, the ability
            // goes through logic.PerformPassiveAbility.
            if (specialPoints.Count > 0)
                logic.DestroyMatches(
                    new Models.ComboModel(ComboType.Ability, specialPoints, specialPoints[0], SpecialAbilityType.ExplodeSpecials), 1);
            else
            {
                logic.PerformPassiveAbility(this);
            }
        }
    }
}
