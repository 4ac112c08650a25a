/*
 * Turns ordinary yellow-matching slots into board specials, each given a random facing, and fires
 * them along that facing. Fill seeds board specials up to a cap after the base fill. RefillSlots
 * may add more, but only among slots just refilled and never beyond the cap. The cap, the
 * per-refill rate and the refill chance come from arenaConfig.extraData when present, and from the
 * constants otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Utils;
using Match3Engine.Data;
using Match3Engine.Models;

namespace Match3Engine.Models
{
    public class RocketBoard : BoardModel
    {
        private const int MAX_BOARD_SPECIAL_TILES = 3;
        private const int REPLENISH_RATE = 1;
        private const float REPLENISH_CHANCE = 1f;

        /// <summary>
        /// Reads "maxBoardSpecialTiles" when the key exists and falls back to 3 otherwise;
        /// Convert.ToInt32 throws if the stored value cannot be converted.
        /// </summary>
        protected int MaxBoardSpecialTiles
        {
            get
            {
                int maxBoardSpecialTiles = MAX_BOARD_SPECIAL_TILES;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("maxBoardSpecialTiles"))
                    maxBoardSpecialTiles = Convert.ToInt32(arenaConfig.extraData["maxBoardSpecialTiles"]);
                return maxBoardSpecialTiles;
            }
        }

        protected int ReplenishRate
        {
            get
            {
                int replenishRate = REPLENISH_RATE;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishRate"))
                    replenishRate = Convert.ToInt32(arenaConfig.extraData["replenishRate"]);
                return replenishRate;
            }
        }

        /// <summary>
        /// This is a fraction that RefillSlots scales to a whole percentage.
        /// </summary>
        protected float ReplenishChance
        {
            get
            {
                float replenishChance = REPLENISH_CHANCE;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishChance"))
                    replenishChance = Convert.ToSingle(arenaConfig.extraData["replenishChance"]);
                return replenishChance;
            }
        }

        /// <summary>
        /// ConvertSlots samples this list to give each new board special its facing, and
        /// GetAreaOfBoardSpecialEffect reads that facing back.
        /// </summary>
        private List<SlotStatusType> directions = new List<SlotStatusType>() { SlotStatusType.Up, SlotStatusType.Right, SlotStatusType.Down, SlotStatusType.Left };

        public RocketBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slotColors, slotValues, arenaConfig, extraData)
        {
        }

        public RocketBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slots, cells, arenaConfig, extraData)
        {
        }

        /// <summary>
        /// A position is excluded if it is already special, lies outside availablePoints when that
        /// list is given, is already a board special, or does not match yellow.
        /// </summary>
        bool IgnorePosition(int x, int y, List<Point> availablePoints = null)
        {
            return this[x, y].IsSpecial || ((availablePoints != null && !availablePoints.Contains(new Point(x, y))) || this[x, y].value == SlotValueType.BoardSpecial || !this[x, y].MatchesWithColor(SlotColor.Yellow));
        }

        public override void Fill(GameLogic logic)
        {
            base.Fill(logic);

            // Seeds up to the full cap, choosing from the whole board because no availablePoints
            // list is passed.
            ConvertSlots(MaxBoardSpecialTiles, logic.Random);
        }

        public override List<Point> RefillSlots(GameLogic logic, bool ignoreCombos)
        {
            List<Point> refillSlots = base.RefillSlots(logic, ignoreCombos);

            // A ReplenishChance of 0.25 becomes Chance(25), and the default of 1f becomes
            // Chance(100).
            if (logic.Random.Chance((int)Math.Round(ReplenishChance * 100)))
            {
                List<Point> boardSpecials = Where((m) => { return m.value == SlotValueType.BoardSpecial; });
                // Counts the remaining capacity under the cap across the whole board, not just the
                // refilled slots.
                int availableSpecials = MaxBoardSpecialTiles - boardSpecials.Count;

                if (availableSpecials > 0 && refillSlots.Count > 0)
                {
                    // Only positions that were just refilled can be converted. For example, a cap
                    // of 3, one existing special, a rate of 1 and five refilled slots give
                    // min(min(1, 2), 5) = 1.
                    ConvertSlots(Math.Min(Math.Min(ReplenishRate, availableSpecials), refillSlots.Count), logic.Random, refillSlots);
                }
            }

            return refillSlots;
        }

        List<Point> ConvertSlots(int amount, RandomWrapper random, List<Point> availablePoints = null)
        {
            // The priority predicate is false for every position, and IgnorePosition with
            // availablePoints decides which positions are excluded.
            List<Point> avaiablePositions = GetSlotPrioritize(random, amount, (x, y) => { return false; }, (x, y) => { return IgnorePosition(x, y, availablePoints); });

            foreach (Point position in avaiablePositions)
            {
                // Replaces the slot with a new model built from its BoardSpecial form, then stores
                // a random facing in status.
                SlotModel model = new SlotModel(this[position].ToSpecial(SlotValueType.BoardSpecial));
                model.status = directions.Sample(random);

                this[position] = model;
            }

            return avaiablePositions;
        }

        public override List<Point> GetAreaOfBoardSpecialEffect(GameLogic logic, Point position, List<Point> positionsToDestroy)
        {
            // Up, and any status not handled below, maps to (0, -1), which means decreasing y.
            Point direction = new Point(0, -1);

            switch (this[position].status)
            {
                case Data.SlotStatusType.Right:
                    direction = new Point(1, 0);
                    break;
                case Data.SlotStatusType.Down:
                    direction = new Point(0, 1);
                    break;
                case Data.SlotStatusType.Left:
                    direction = new Point(-1, 0);
                    break;
                default:
                    break;
            }

            return GetAreaOfEffectForDirections(position, new[] { direction }, true, true);
        }

        public override BoardModel Clone()
        {
            SlotModel[,] clonedSlots = new SlotModel[Columns, Rows];
            CellModel[,] clonedCells = new CellModel[Columns, Rows];

            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    // Builds new slot and cell objects for each position, so the clone does not
                    // hold the original's models.
                    clonedSlots[x, y] = new SlotModel(slots[x, y]);
                    clonedCells[x, y] = new CellModel(cells[x, y]);
                }
            }

            // Because the dictionary is new, adding or removing keys on the clone leaves the
            // original unchanged, but the values and arenaConfig remain shared references.
            Dictionary<string, object> newExtraData = new Dictionary<string, object>(extraData);

            return new RocketBoard(clonedSlots, clonedCells, arenaConfig, newExtraData);
        }
    }
}
