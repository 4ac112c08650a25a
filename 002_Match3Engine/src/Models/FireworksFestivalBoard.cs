/*
 * Gives a board of up to four directional firework tiles, each pointing one way and clearing along
 * that line when it fires. Fill seeds the board with fireworks and RefillSlots may add more among
 * the refilled slots. Both paths go through ConvertSlots, which asks the base class for candidate
 * positions, filtered by IgnorePosition. The Up/Right/Down/Left status stored on each firework is
 * later read by GetAreaOfBoardSpecialEffect to choose the single direction of its effect. The
 * limits come from the arena config's extraData when present, otherwise from the constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models {
    public class FireworksFestivalBoard : BoardModel {
        /// <summary>
        /// Fallback values used when the arena config's extraData lacks the matching key.
        /// REPLENISH_CHANCE is a fraction, so 1f means every refill may add fireworks.
        /// </summary>
        private const int MAX_BOARD_SPECIAL_TILES = 4;
        private const int REPLENISH_RATE = 1;
        private const float REPLENISH_CHANCE = 1f;

        /// <summary>
        /// Read from arenaConfig.extraData, not from the extraData passed to the constructor, and
        /// re-read on every access. Convert throws if the stored value cannot be converted to the
        /// target type.
        /// </summary>
        protected int MaxBoardSpecialTiles { get { int r = MAX_BOARD_SPECIAL_TILES; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("maxBoardSpecialTiles")) r = Convert.ToInt32(arenaConfig.extraData["maxBoardSpecialTiles"]); return r; } }
        protected int ReplenishRate { get { int r = REPLENISH_RATE; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishRate")) r = Convert.ToInt32(arenaConfig.extraData["replenishRate"]); return r; } }
        protected float ReplenishChance { get { float r = REPLENISH_CHANCE; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishChance")) r = Convert.ToSingle(arenaConfig.extraData["replenishChance"]); return r; } }

        /// <summary>
        /// Leaves the combo list unchanged and asks only that falling be deferred whenever at least
        /// one combo is Manual.
        /// </summary>
        public override List<ComboModel> BeforeCombosDestroy(GameLogic logic, List<ComboModel> combosToDestroy, out bool deferFallPieces) {
            deferFallPieces = false;
            foreach (ComboModel combo in combosToDestroy) {
                if (combo.type == ComboType.Manual) deferFallPieces = true;
            }
            return combosToDestroy;
        }

        /// <summary>
        /// Slots matching any of these colours never become fireworks.
        /// </summary>
        private List<SlotColor> ignoreColors = new List<SlotColor>() { SlotColor.Blue, SlotColor.Yellow, SlotColor.Brown };
        /// <summary>
        /// Pool from which each new firework's direction is drawn at random.
        /// </summary>
        private List<SlotStatusType> directions = new List<SlotStatusType>() { SlotStatusType.Up, SlotStatusType.Right, SlotStatusType.Down, SlotStatusType.Left };

        public FireworksFestivalBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData)
                    : base(slotColors, slotValues, arenaConfig, extraData) {
            IsBoardSpecialExplodeImidiate = false;
        }

        public FireworksFestivalBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData)
                    : base(slots, cells, arenaConfig, extraData) {
            IsBoardSpecialExplodeImidiate = false;
        }

        /// <summary>
        /// True when the slot must not become a firework: already special, already a BoardSpecial,
        /// matching an ignored colour, or outside availablePoints when that list is given.
        /// </summary>
        private bool IgnorePosition(int x, int y, List<Point> availablePoints = null) {
            return this[x, y].IsSpecial || (availablePoints != null && !availablePoints.Contains(new Point(x, y))) ||
                        this[x, y].value == SlotValueType.BoardSpecial || ignoreColors.Any((c) => this[x, y].MatchesWithColor(c));
        }

        public override void Fill(GameLogic logic) {
            base.Fill(logic);

            // Runs after the base fill so that the conversion picks from the finished board, with
            // no restriction on position.
            ConvertSlots(MaxBoardSpecialTiles, logic.Random);
        }

        /// <summary>
        /// Fireworks are added only among the freshly refilled slots, and only when the chance roll
        /// succeeds; the fraction is rounded to a whole percent, so 0.25 is passed as 25.
        /// </summary>
        public override List<Point> RefillSlots(GameLogic logic, bool isChainReaction) {
            List<Point> fillSlots = base.RefillSlots(logic, isChainReaction);

            // LOGIC
            if (logic.Random.Chance((int)Math.Round(ReplenishChance * 100))) {
                List<Point> oldFireworks = Where(m => m.value == SlotValueType.BoardSpecial);
                // With a limit of 4 and 3 fireworks already present, spaceLeft is 1; with a rate
                // of 1 and 5 refilled slots, min(min(1, 1), 5) = 1 slot is converted.
                int spaceLeft = MaxBoardSpecialTiles - oldFireworks.Count;
                if (spaceLeft > 0 && fillSlots.Count > 0) ConvertSlots(Math.Min(Math.Min(ReplenishRate, spaceLeft), fillSlots.Count), logic.Random, fillSlots);
            }

            return fillSlots;
        }

        /// <summary>
        /// The first predicate passed to GetSlotPrioritize rejects nothing, while the second
        /// applies IgnorePosition, so candidates are restricted to the given points when these are
        /// supplied.
        /// </summary>
        private List<Point> ConvertSlots(int amount, RandomWrapper random, List<Point> availablePoints = null) {
            List<Point> points = GetSlotPrioritize(
                random,
                amount,
                (x, y) => false, // ignore no points
                (x, y) => IgnorePosition(x, y, availablePoints)
            );
            foreach (Point point in points) {
                // The new slot is built from the old slot turned into a BoardSpecial, then given a
                // random direction before it replaces the old slot.
                SlotModel s = new SlotModel(this[point].ToSpecial(SlotValueType.BoardSpecial)) {
                        status = directions.Sample(random)
                    };
                this[point] = s;
            }
            return points;
        }

        public override List<Point> GetAreaOfBoardSpecialEffect(GameLogic logic, Point position, List<Point> positionsToDestroy) {
            Point direction = new Point(0, -1);
            // Right, Down and Left map to their offsets, while Up and any other status keep the
            // default (0, -1).
            switch (this[position].status) {
                case SlotStatusType.Right:
                    direction = new Point(1, 0);
                    break;
                case SlotStatusType.Down:
                    direction = new Point(0, 1);
                    break;
                case SlotStatusType.Left:
                    direction = new Point(-1, 0);
                    break;
            }
            return GetAreaOfEffectForDirections(position, new Point[] { direction }, true, true);
        }

        /// <summary>
        /// Builds a fresh SlotModel and CellModel from every position and a new dictionary holding
        /// the same extraData entries. The arena config reference is shared with the original.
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
            return new FireworksFestivalBoard(newSlots, newCells, this.arenaConfig, newExtraData);
        }
    }
}
