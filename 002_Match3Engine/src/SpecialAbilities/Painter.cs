/*
 * Recolors up to a configured number of random normal tiles to the colour that already covers the
 * most slots, then checks the repainted tiles for combos once the conversion finishes. The
 * constructor reads the tile limit. Use counts the colours, samples and recolours the tiles, and
 * passes a callback that either destroys the combos found or ends the move.
 */
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Utils;

namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class Painter : SpecialAbility
    {
        private int maxNumberOfTilesToPaint;

        public Painter(PlayerControl player) : base(player, 0)
        {
            // Falls back to 7 tiles when additionalParams is null or has no entry with this key.
            var additionallPaintingTilesParam =
                Config.additionalParams?.FirstOrDefault(param => param.key == "maxNumberOfTilesToPaint");
            maxNumberOfTilesToPaint = additionallPaintingTilesParam != null
                ? System.Convert.ToInt32(additionallPaintingTilesParam.value)
                : 7;
        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

            var possibleBonusColors = new List<SlotColor>
            {
                SlotColor.Blue,
                SlotColor.Red,
                SlotColor.Yellow,
                SlotColor.Green
            };
            var paintColor = SlotColor.Green;
            var maxCount = 0;
            foreach (var color in possibleBonusColors)
            {
                var currentCount = logic.Board.Where(slot => slot.MatchesWithColor(color)).Count;
                // The strict comparison keeps the earliest colour on ties, so Blue wins a Blue/Red
                // tie; if no colour matches any slot, Green is kept.
                if (currentCount > maxCount)
                {
                    maxCount = currentCount;
                    paintColor = color;
                }
            }

            // Tiles that already match paintColor are left out, so the limit is spent only on
            // tiles that need a new colour.
            var normalTiles =
                logic.Board.Where(slot => slot.value == SlotValueType.Normal && !slot.MatchesWithColor(paintColor));
            var target = new List<Point>();

            while (target.Count < maxNumberOfTilesToPaint && normalTiles.Count > 0)
            {
                var point = normalTiles.Sample(logic.Random);
                target.Add(point);
                normalTiles.Remove(point);
            }

            var toConvert = new List<ConvertSlotModel>();
            for (var i = 0; i < target.Count; i++)
            {
                var tile = target[i];
                var slot = logic.Board[tile];
                slot.color = paintColor;
                // The score comes from the rules' per-colour override when one exists for
                // paintColor; otherwise it is 1.
                if (logic.gameRules.colorScoreOverride != null && logic.gameRules.colorScoreOverride.ContainsKey(paintColor))
                    slot.score = (byte) logic.gameRules.colorScoreOverride[paintColor];
                else
                    slot.score = 1;

                toConvert.Add(new ConvertSlotModel(slot, tile, ConvertType.Color));
            }

            logic.ConvertSlots(new ConversionModel(toConvert, ConversionOrigin.AbilityActivated,
                SpecialAbilityType.Painter, () => { 
                    // Only the repainted points are searched, so combos elsewhere on the board do
                    // not trigger destruction here; with none found, the move ends.
                    var comboList = BoardAnalyzer.GetAllCombos(logic, target);
                    if (comboList.Count > 0)
                    {
                        logic.DestroyMatches(comboList);
                    }
                    else
                    {
                        logic.EndMove();
                    }
                })            
            );
        }
    }
}
