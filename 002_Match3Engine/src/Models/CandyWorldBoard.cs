/*
 * Marks some orange or green slots as board-special tiles, up to a maximum read from the arena
 * config. Fill runs the base fill, converts up to MaxBoardSpecialTiles slots, then lets the
 * spawning engine shift existing combos. RefillSlots may add more special tiles, but only into
 * freshly refilled positions in columns that hold no special tile yet. GetEnergyGivenPositions
 * picks the combo positions that charge energy from the player colors and game rules. Clone builds
 * an independent board of the same type.
 */
using Match3Engine.Data;
using Match3Engine.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match3Engine.Models
{
    public class CandyWorldBoard : BoardModel
    {
        /// <summary>
        /// Defaults used when arenaConfig.extraData has no override for the matching key.
        /// </summary>
        const int MAX_BOARD_SPECIAL_TILES = 2;
        const int REPLENISH_RATE = 1;
        const float REPLENISH_CHANCE = 0.6f;

        /// <summary>
        /// Uses the "maxBoardSpecialTiles" value from extraData when present, otherwise 2. The same
        /// lookup applies to ReplenishRate and ReplenishChance.
        /// </summary>
        protected int MaxBoardSpecialTiles
        {
            get
            {
                int result = MAX_BOARD_SPECIAL_TILES;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("maxBoardSpecialTiles"))
                    result = Convert.ToInt32(arenaConfig.extraData["maxBoardSpecialTiles"]);
                return result;
            }
        }

        protected int ReplenishRate
        {
            get
            {
                int result = REPLENISH_RATE;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishRate"))
                    result = Convert.ToInt32(arenaConfig.extraData["replenishRate"]);
                return result;
            }
        }

        protected float ReplenishChance
        {
            get
            {
                float result = REPLENISH_CHANCE;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishChance"))
                    result = Convert.ToSingle(arenaConfig.extraData["replenishChance"]);
                return result;
            }
        }

        /// <summary>
        /// Only slots of these two colors can become special tiles. A converted slot gets the other
        /// color of the pair as color2.
        /// </summary>
        List<SlotColor> BOARD_SPECIAL_COLORS = new List<SlotColor>() { SlotColor.Orange, SlotColor.Green };

        public CandyWorldBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slotColors, slotValues, arenaConfig, extraData)
        {
        }

        public CandyWorldBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slots, cells, arenaConfig, extraData)
        {
        }

        public override void Fill(GameLogic logic)
        {
            base.Fill(logic);

            // Runs after the base fill so conversion works on a full board, and before
            // ShiftExistingCombos so the shift sees the converted tiles.
            ConvertSlots(MaxBoardSpecialTiles, logic.Random);

            logic.spawningEngine.ShiftExistingCombos(this);
        }

        public override List<Point> RefillSlots(GameLogic logic, bool isChainReaction)
        {
            List<Point> positions = base.RefillSlots(logic, isChainReaction);

            // The chance is passed as a percentage: the default 0.6 becomes Math.Round(60.0) = 60.
            if (logic.Random.Chance((int) Math.Round(ReplenishChance * 100f)))
            {
                List<Point> chestPositions = Where((m) => m.value == SlotValueType.BoardSpecial);
                List<Point> availablePoints = new List<Point>();

                foreach (var point in positions)
                {
                    // A refilled point qualifies only if no existing special tile shares its
                    // column.
                    if (chestPositions.FindIndex((pos) => pos.x == point.x) == -1)
                        availablePoints.Add(point);
                }

                // Example: max 2 with one special on the board gives needToSpawn 1; with rate 1
                // and 3 available points, 1 slot is converted.
                int needToSpawn = MaxBoardSpecialTiles - chestPositions.Count;

                if (needToSpawn > 0 && availablePoints.Count > 0)
                    ConvertSlots(Math.Min(Math.Min(ReplenishRate, needToSpawn), availablePoints.Count), logic.Random, availablePoints);
            }

            return positions;
        }

        List<Point> ConvertSlots(int amount, RandomWrapper random, List<Point> availablePoints = null)
        {
            // The second predicate rules out slots that are already special, lie outside
            // availablePoints (when given), or are not orange or green. The first predicate
            // returns false for every slot.
            var pos = GetSlotPrioritize(random, amount, (x, y) => false, (x, y) => this[x, y].IsSpecial || (availablePoints != null && !availablePoints.Contains(new Point(x, y))) || !BOARD_SPECIAL_COLORS.Contains(this[x, y].color));

            foreach (Point p in pos)
            {
                // Replaces the slot with a copy so other fields carry over. Orange gets green as
                // color2, and green gets orange.
                SlotModel m = new SlotModel(this[p])
                {
                    value = SlotValueType.BoardSpecial,
                    color2 = (this[p].color == BOARD_SPECIAL_COLORS[0]) ? BOARD_SPECIAL_COLORS[1] : BOARD_SPECIAL_COLORS[0]
                };
                this[p] = m;
            }

            return pos;
        }

        /// <summary>
        /// A combo counts unless its color is the opponent's, or bothColorsChargeEnergy is set.
        /// From it, positions matching the current player's color are taken, plus the opponent's
        /// color when both colors charge. Distinct drops points shared by overlapping combos.
        /// </summary>
        public override List<Point> GetEnergyGivenPositions(GameLogic logic, List<ComboModel> combosToDestroy, List<Point> positionsToDestroy)
        {
            List<Point> energyGivingPositions = new List<Point>();

            foreach (var combo in combosToDestroy)
                if (combo.GetComboColor(logic) != logic.CurrentOpponent.SlotType || logic.gameRules.bothColorsChargeEnergy)
                    energyGivingPositions.AddRange(combo.positions.Where((position) =>
                                                                                    this[position].MatchesWithColor(logic.CurrentPlayer.SlotType) ||
                                                                                    (logic.gameRules.bothColorsChargeEnergy && this[position].MatchesWithColor(logic.CurrentOpponent.SlotType))));

            return energyGivingPositions.Distinct().ToList();
        }

        /// <summary>
        /// Slots and cells are copied one by one through their copy constructors, and extraData
        /// goes into a new dictionary. arenaConfig is passed by reference.
        /// </summary>
        public override BoardModel Clone()
        {
            SlotModel[,] newSlots = new SlotModel[Columns, Rows];
            CellModel[,] newCells = new CellModel[Columns, Rows];

            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    newSlots[x, y] = new SlotModel(slots[x, y]);
                    newCells[x, y] = new CellModel(cells[x, y]);
                }
            }

            Dictionary<string, object> newExtraData = new Dictionary<string, object>(extraData);

            return new CandyWorldBoard(newSlots, newCells, arenaConfig, newExtraData);
        }
    }
}
