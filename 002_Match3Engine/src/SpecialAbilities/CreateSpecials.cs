/*
 * Turns up to three randomly sampled normal tiles into temporary row, column, bomb or fireworks
 * specials, each marked with the AbilityTempSpecial flag, and registers itself as a passive
 * ability for the turn. Remove later finds every slot still carrying that flag and converts it
 * back to a normal value with the flag cleared. It then hands doneCallback to that conversion, or
 * calls it directly when no flagged slot remains.
 */
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Utils;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class CreateSpecials : SpecialAbility
    {
        public CreateSpecials(PlayerControl player) : base(player, 0)
        {
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

            // Slots that cannot take part in matches are excluded from both lists; existing
            // specials are kept apart so new ones can be held away from them.
            var normalTiles = new List<Point>(logic.Board.Where(slot =>
                slot.value == SlotValueType.Normal && slot.CanParticipateInMatches()));
            var specialTiles =
                new List<Point>(logic.Board.Where(slot => slot.IsSpecial && slot.CanParticipateInMatches()));

            var target = new List<Point>();
            var booster = new[]
                {SlotValueType.Row, SlotValueType.Column, SlotValueType.Bomb, SlotValueType.Fireworks};
            var specials = new List<SlotValueType>();

            // Every pass removes the sampled point from normalTiles, whether it is accepted or
            // rejected, so the loop ends even when fewer than three well-spaced tiles exist.
            while (target.Count < 3 && normalTiles.Count > 0)
            {
                var pointToAdd = normalTiles.Sample(logic.Random);

                var pointsSumList = new List<Point>(target);
                // Existing specials are checked for adjacency only on passes where this Chance(70)
                // call returns true, so a new special can still land beside an old one.
                if (logic.Random.Chance(70))
                    pointsSumList.AddRange(specialTiles);

                var sumOfSquares = false;
                foreach (var addedPoint in pointsSumList)
                {
                    // A squared distance of exactly 1 means the tiles share an edge: from (3,4),
                    // the point (3,5) gives 0+1=1 and is rejected, while the diagonal (4,5) gives
                    // 1+1=2 and is allowed.
                    if (	System.Math.Pow((addedPoint.x - pointToAdd.x),2) + System.Math.Pow((addedPoint.y - pointToAdd.y),2) == 1)
                    {
                        sumOfSquares = true;
                        break;
                    }
                }

                if (sumOfSquares)
                {
                    normalTiles.Remove(pointToAdd);
                    continue;
                }

                target.Add(pointToAdd);
                normalTiles.Remove(pointToAdd);
                // specials grows in step with target, so specials[i] is the booster type used for
                // target[i] below.
                specials.Add(booster.Sample(logic.Random));
            }

            var toConvert = new List<ConvertSlotModel>();
            for (var i = 0; i < target.Count; i++)
            {
                var tile = target[i];
                var val = specials[i];
                var temp = logic.Board[tile].ToSpecial(val);
                // Remove finds the tiles to revert by this flag.
                temp.status |= SlotStatusType.AbilityTempSpecial;
                toConvert.Add(new ConvertSlotModel(temp, tile, ConvertType.Value));
            }

            logic.ConvertSlots(new ConversionModel(toConvert, ConversionOrigin.AbilityActivated,
                SpecialAbilityType.CreateSpecials));

            logic.SetPassiveAbility(this);
        }

        public override void Remove(GameLogic logic, System.Action doneCallback)
        {
            var tempSpecials = logic.Board.Where(slot => (slot.status & SlotStatusType.AbilityTempSpecial) != 0);

            if (tempSpecials.Count > 0)
            {
                var toConvert = new List<ConvertSlotModel>();

                for (var i = 0; i < tempSpecials.Count; i++)
                {
                    var position = tempSpecials[i];
                    var slot = logic.Board[position].ToSpecial(SlotValueType.Normal);
                    slot.status &= ~SlotStatusType.AbilityTempSpecial;
                    toConvert.Add(new ConvertSlotModel(slot, position, ConvertType.Value));
                }


                logic.ConvertSlots(new ConversionModel(toConvert, ConversionOrigin.AbilityRemoved,
                    SpecialAbilityType.CreateSpecials, doneCallback, this));
            }
            else
            {
                if (doneCallback != null)
                    doneCallback();
            }
        }

        public override bool IsPassiveAbility
        {
            get { return true; }
        }

        public override PassiveAbilityScope Scope
        {
            get { return PassiveAbilityScope.Turn; }
        }
    }
}
