/*
 * Runs a per-turn rocket strike. On the first move of a turn it picks a random point and marks the
 * cells GetBomb returns around it as RocketTarget. When the last move ends it destroys the same
 * area as a SpecialDelivery ability. At the next BeforeCombosDestroy it turns those cells back to
 * Normal. Both flags and the target point live in extraData, so clones keep them. The revert flag
 * is a plain field, and a clone starts with it false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
    public class RocketRiotBoard : BoardModel {
        /// <summary>
        /// Set only by the last-move strike; it makes the next BeforeCombosDestroy restore the
        /// marked cells.
        /// </summary>
        private bool revertCellsOnNextDestroy = false;

        public RocketRiotBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary<string, object> extraData)
                    : base(slotColors, slotValues, config, extraData) { }

        public RocketRiotBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config, Dictionary<string, object> extraData)
                    : base(slots, cells, config, extraData) { }

        public bool ConvertTargetOnMoveStart {
            get { return extraData.ContainsKey("convertTargetOnMoveStart") && Convert.ToBoolean(extraData["convertTargetOnMoveStart"]); }
            private set { extraData["convertTargetOnMoveStart"] = value; }
        }

        public bool FireOnLastMoveEnd {
            get { return extraData.ContainsKey("fireOnLastMoveEnd") && Convert.ToBoolean(extraData["fireOnLastMoveEnd"]); }
            private set { extraData["fireOnLastMoveEnd"] = value; }
        }

        public Point Position {
            // Point.MinValue stands for "no target yet" when either coordinate key is missing.
            get { return extraData.ContainsKey("positionX") && extraData.ContainsKey("positionY") ? new Point(Convert.ToInt32(extraData["positionX"]), Convert.ToInt32(extraData["positionY"])) : Point.MinValue; }
            private set { extraData["positionX"] = value.x; extraData["positionY"] = value.y; }
        }

        public override BoardEventModel onTurnStart(GameLogic logic) {
            FireOnLastMoveEnd = true;
            // Both flags are armed together at turn start, so one target is chosen and fired per
            // turn.
            ConvertTargetOnMoveStart = true;
            return null;
        }
        
        public override BoardEventModel onMoveStart(GameLogic logic) {
            // Only the first move after turn start passes, because ConvertTargetOnMoveStart is
            // cleared right below. Once the strike has fired, the cleared FireOnLastMoveEnd blocks
            // this as well.
            if (!FireOnLastMoveEnd || !ConvertTargetOnMoveStart) return null;
            ConvertTargetOnMoveStart = false;
            BoardEventModel eventModel = new BoardEventModel();
            // The chosen point is stored so onMoveEnd and BeforeCombosDestroy can rebuild the same
            // GetBomb area from it.
            Position = new Point(logic.Random.Range(1, Columns - 1), logic.Random.Range(1, Rows - 1));
            eventModel.convertedCells = ConvertCellsToVegas(GetBomb(Position, true, true));
            return eventModel;
        }
        
        public override BoardEventModel onMoveEnd(GameLogic logic)
        {
            // The MinValue check skips the strike when no target was ever chosen.
            if (logic.Moves == 0 && FireOnLastMoveEnd && Position != Point.MinValue)
            {
                FireOnLastMoveEnd = false;
                List<Point> positions = GetBomb(Position, true, true);
                // Set before DestroyMatches, so the revert happens on the BeforeCombosDestroy call
                // that follows.
                revertCellsOnNextDestroy = true;
                logic.DestroyMatches(new ComboModel(ComboType.Ability, positions, Position, SpecialAbilityType.SpecialDelivery));
                return new BoardEventModel();
            }
            return null;
        }

        private CellsConversionModel ConvertCellsToVegas(List<Point> points)
        {
            List<ConvertCellModel> conversions = new List<ConvertCellModel>();
            foreach (Point point in points) {
                // Keeps the cell's color and changes only its type. The updated cell is then read
                // back into the conversion record.
                SetCell(point, new CellModel(GetCell(point)){cellType = CellType.RocketTarget});
                conversions.Add(new ConvertCellModel(GetCell(point), point));
            }
            return new CellsConversionModel(conversions);
        }


        public override List<ComboModel> BeforeCombosDestroy(GameLogic logic, List<ComboModel> combosToDestroy, out bool deferFallPieces) {
            deferFallPieces = false;
            // deferFallPieces is always false here, and the combos are returned unchanged. This
            // hook only adds the cell revert.
            if (!revertCellsOnNextDestroy || Position == Point.MinValue) return combosToDestroy;
            revertCellsOnNextDestroy = false;
            List<ConvertCellModel> conversions = new List<ConvertCellModel>();
            // Recomputes the area from the stored Position, giving the same points that
            // onMoveStart marked.
            foreach (Point point in GetBomb(Position, true, true)) {
                SetCell(point, new CellModel(GetCell(point)){cellType = CellType.Normal});
                conversions.Add(new ConvertCellModel(GetCell(point), point));
            }
            logic.ConvertCells(new CellsConversionModel(conversions)); //Tell the board to convert from RocketTarget to Normal
            return combosToDestroy;
        }

        /// <summary>
        /// Copies slots, cells and extraData into new containers. The target point and both flags
        /// carry over, while revertCellsOnNextDestroy starts false in the clone.
        /// </summary>
        public override BoardModel Clone() {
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
            return new RocketRiotBoard(newSlots, newCells, this.arenaConfig, newExtraData);
        }
    }
}
