/*
 * On the last move of each turn, fires a RubberDucky ability along one randomly chosen row. The
 * origin is placed in the rightmost column. onTurnStart arms a flag kept in extraData, and
 * onMoveEnd fires only once Moves has reached 0, then disarms the flag. Clone copies slots, cells
 * and extraData, so a copied board keeps the armed state.
 */
using System;
using System.Collections.Generic;

using Match3Engine;
using Match3Engine.Data;

namespace Match3Engine.Models
{
    public class DuckSeasonBoard : BoardModel
    {
        public DuckSeasonBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary<string, object> extraData)
                    : base(slotColors, slotValues, config, extraData) { }

        public DuckSeasonBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config, Dictionary<string, object> extraData)
                    : base(slots, cells, config, extraData) { }

        /// <summary>
        /// Stored in extraData so clones inherit it; a missing key reads as false.
        /// </summary>
        public bool FireOnLastMoveEnd {
            get { return extraData.ContainsKey("fireOnLastMoveEnd") && Convert.ToBoolean(extraData["fireOnLastMoveEnd"]); }
            private set { extraData["fireOnLastMoveEnd"] = value; }
        }

        public override BoardEventModel onTurnStart(GameLogic logic) {
            // Re-armed at every turn start, so the row clear can happen once per turn.
            FireOnLastMoveEnd = true;
            return null;
        }

        public override BoardEventModel onMoveEnd(GameLogic logic)
        {
            // Returns null on every move except the last one of an armed turn.
            if (!(logic.Moves == 0 && FireOnLastMoveEnd)) return null;
            // The flag is cleared before destroying, so another move end in the same turn cannot
            // fire again.
            FireOnLastMoveEnd = false;
            // Only the row is random; x is fixed at Columns - 1.
            Point origin = new Point(logic.Board.Columns -1, logic.Random.Range(0, Rows));
            List<Point> positions = logic.Board.GetRow(origin, true, true);
            // The row's positions are destroyed through the logic as a single RubberDucky ability
            // combo anchored at the origin.
            logic.DestroyMatches(new ComboModel(ComboType.Ability, positions, origin, SpecialAbilityType.RubberDucky));
            // An empty but non-null event marks that the effect fired, unlike the null returned
            // otherwise.
            return new BoardEventModel();
        }

        public override BoardModel Clone()
        {
            var newSlots = new SlotModel[Columns, Rows];
            var newCells = new CellModel[Columns, Rows];
            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    newSlots[x, y] = new SlotModel(this.slots[x, y]);
                    newCells[x, y] = new CellModel(this.cells[x, y]);
                }
            }
            var newExtraData = new Dictionary<string, object>(this.extraData);
            return new DuckSeasonBoard(newSlots, newCells, this.arenaConfig, newExtraData);
        }
    }
}
