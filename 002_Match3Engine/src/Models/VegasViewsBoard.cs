/*
 * Gives a board on which one Vegas cell can appear at a time. At the start of each turn
 * onTurnStart may turn a Normal cell into Vegas. When a regular combo covers a Vegas cell,
 * BeforeCombosDestroy turns that cell back to Normal. It then gathers that combo and every combo
 * chained to it through origins, and multiplies both their combo scores and the scores of their
 * slots. Both kinds of change are reported to GameLogic as conversion models, cell changes first.
 * Limits and the multiplier come from the arena config's extraData when present, otherwise from
 * the constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models {
    public class VegasViewsBoard : BoardModel {
        private const int MAX_BOARD_SPECIAL_TILES = 1;
        private const int REPLENISH_RATE = 1;
        private const float REPLENISH_CHANCE = 1f;
        /// <summary>
        /// Factor applied to both combo and slot scores when a Vegas cell is matched.
        /// </summary>
        private const int SCORE_MULTIPLIER = 2;

        /// <summary>
        /// Each value is looked up in arenaConfig.extraData on every access; a missing key falls
        /// back to the constant, and a value that cannot be converted makes Convert throw.
        /// </summary>
        protected int MaxBoardSpecialTiles { get { int r = MAX_BOARD_SPECIAL_TILES; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("maxBoardSpecialTiles")) r = Convert.ToInt32(arenaConfig.extraData["maxBoardSpecialTiles"]); return r; } }
        protected int ReplenishRate { get { int r = REPLENISH_RATE; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishRate")) r = Convert.ToInt32(arenaConfig.extraData["replenishRate"]); return r; } }
        protected float ReplenishChance { get { float r = REPLENISH_CHANCE; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishChance")) r = Convert.ToSingle(arenaConfig.extraData["replenishChance"]); return r; } }
        protected int ScoreMultiplier { get { int r = SCORE_MULTIPLIER; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("scoreMultiplier")) r = Convert.ToInt32(arenaConfig.extraData["scoreMultiplier"]); return r; } }

        public VegasViewsBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary<string, object> extraData)
                    : base(slotColors, slotValues, config, extraData) { }

        public VegasViewsBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config, Dictionary<string, object> extraData)
                    : base(slots, cells, config, extraData) { }

        /// <summary>
        /// Returns an empty event unless a conversion happens, in which case convertedCells holds
        /// the cells turned to Vegas.
        /// </summary>
        public override BoardEventModel onTurnStart(GameLogic logic) {
            BoardEventModel boardEvent = new BoardEventModel();
            
            //LOGIC
            int vegasCount = 0;
            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                    if (GetCell(x, y).cellType == CellType.Vegas)
                        vegasCount++;
            }
            // With the default limit of 1 and no Vegas cells, spaceLeft is 1, and min(1, 1) = 1
            // cell is converted if the percent roll succeeds. With one Vegas cell already present
            // nothing is added.
            int spaceLeft = MaxBoardSpecialTiles - vegasCount;
            if(spaceLeft > 0 && logic.Random.Chance((int)Math.Round(ReplenishChance * 100)))
            {
                boardEvent.convertedCells = convertCellsToVegas(Math.Min(ReplenishRate, spaceLeft), logic.Random);
            }
            return boardEvent;
        }

        /// <summary>
        /// Changes cell types and scores in place but always returns the same list, and never
        /// defers falling.
        /// </summary>
        public override List<ComboModel> BeforeCombosDestroy(GameLogic logic, List<ComboModel> combosToDestroy, out bool deferFallPieces) {
            deferFallPieces = false;
            // No Vegas bonus applies on a move in which the current player used an ability.
            if (logic.CurrentPlayer.IsAbilityUsedThisMove) return combosToDestroy;

            List<ConvertCellModel> conversions = new List<ConvertCellModel>();
            List<ComboModel> combosAffected = new List<ComboModel>();
            List<Point> positionsAffected = new List<Point>();
            foreach(ComboModel combo in combosToDestroy) {
                foreach(Point position in combo.positions){
                    // Only regular match combos trigger the bonus; Special, Ability and Manual
                    // combos pass over Vegas cells without consuming them.
                    if(combo.type != ComboType.Special && combo.type != ComboType.Ability && combo.type != ComboType.Manual
                        && GetCell(position).cellType == CellType.Vegas) {
                        // The cell is reset before it is recorded, so the conversion carries the
                        // Normal cell. If a second combo covers the same position, the cell is
                        // already Normal and is not counted again.
                        SetCell(position, new CellModel(GetCell(position)){cellType = CellType.Normal});
                        conversions.Add(new ConvertCellModel(GetCell(position), position));
                        if(!combosAffected.Contains(combo)) {
                            combosAffected.Add(combo);
                            positionsAffected.AddRange(combo.positions);
                            positionsAffected = positionsAffected.Distinct().ToList();
                        }
                    }
                }
            }
            if(combosAffected.Count > 0) {
                // Cell conversions are sent before the score changes, and only when at least one
                // Vegas cell was consumed.
                logic.ConvertCells(new CellsConversionModel(conversions)); //Tell the board to convert from Vegas to normal
                bool addedNewCombo = true;
                // Repeats until a full pass adds nothing: any combo whose origin lies on an
                // affected position joins, whatever its type, and its positions widen the set for
                // the next pass. Each pass adds at least one combo or ends the loop, so the loop
                // stops.
                while(addedNewCombo) {
                    addedNewCombo = false;
                    foreach(ComboModel combo in combosToDestroy) {
                        if(combosAffected.Contains(combo)) continue;
                        if(positionsAffected.Contains(combo.origin)) {
                            addedNewCombo = true;
                            combosAffected.Add(combo);
                            positionsAffected.AddRange(combo.positions);
                            positionsAffected = positionsAffected.Distinct().ToList();
                        }
                    }
                }
                // Every affected combo and every distinct affected position is multiplied exactly
                // once.
                foreach(ComboModel combo in combosAffected) combo.Score *= ScoreMultiplier;
                List<ConvertSlotModel> conversionsSlot = new List<ConvertSlotModel>();
                foreach(Point point in positionsAffected) {
                    // The product is cast to byte, so by default values above 255 keep only the
                    // low eight bits; for example 200 × 2 = 400 is stored as 144.
                    this[point] = new SlotModel(this[point]){score = (byte) (this[point].score * ScoreMultiplier)};
                    conversionsSlot.Add(new ConvertSlotModel(this[point], point, ConvertType.Both));
                }
                logic.ConvertSlots(new ConversionModel(conversionsSlot, ConversionOrigin.ScoreOnly)); //Tell the board to convert slot score (x2)
            }
            return combosToDestroy;
        }

        /// <summary>
        /// Converts up to count random Normal cells to Vegas and returns the conversions; fewer are
        /// converted when candidates run out.
        /// </summary>
        private CellsConversionModel convertCellsToVegas(int count, RandomWrapper random)
        {
            List<Point> eligiblePoints = new List<Point>();
            // Candidates leave out the last two rows and the first and last columns. On an 8×8
            // board this gives rows 0 to 5 and columns 1 to 6, at most 36 cells.
            for (int y = 0; y < Rows - 2; y++)
            {
                for (int x = 1; x < Columns - 1; x++)
                    if (GetCell(x, y).cellType == CellType.Normal)
                        eligiblePoints.Add(new Point(x, y));
            }

            List<ConvertCellModel> conversions = new List<ConvertCellModel>();
            for (int i = 0; i < count; i++)
            {
                if(eligiblePoints.Count > 0) {
                    // Each chosen point is removed so that it cannot be picked twice, and the
                    // stored cell is read back to record its final state.
                    Point point = eligiblePoints.Sample(random);
                    eligiblePoints.Remove(point);
                    SetCell(point, new CellModel(GetCell(point)){cellType = CellType.Vegas});
                    conversions.Add(new ConvertCellModel(GetCell(point), point));
                }
            }
            return new CellsConversionModel(conversions);
        }

        /// <summary>
        /// Builds a fresh SlotModel and CellModel from every position and a new dictionary holding
        /// the same extraData entries, while sharing the arena config reference.
        /// </summary>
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
            return new VegasViewsBoard(newSlots, newCells, this.arenaConfig, newExtraData);
        }
    }
}
