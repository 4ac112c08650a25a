/*
 * A board variant that, at the start of each real move, turns ordinary slots into BoardSpecial
 * slots until a cap is reached, giving each one a rising score. Its settings come from
 * arenaConfig.extraData, with the constants below as fallbacks. The running next score is kept
 * both in a field and in the board's own extraData. Because of that, Clone and the second
 * constructor pick up where the previous board stopped. onMoveStart counts the existing
 * BoardSpecial slots, checks the chance and delegates the picking and rewriting to ConvertSlots.
 */
using System;
using System.Collections.Generic;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
    public class CrystalCaveBoard : BoardModel
    {
        private const int MAX_BOARD_SPECIAL_TILES = 1;
        private const int REPLENISH_RATE = 1;
        private const float REPLENISH_CHANCE = 1f;
        private const int INITIAL_SCORE = 2;
        
        /// <summary>
        /// Each of these four settings reads the arena override when the key exists and otherwise
        /// uses its constant. For example, with no extraData the cap is 1. Convert throws if a
        /// stored value cannot be converted.
        /// </summary>
        protected int MaxBoardSpecialTiles { get { int r = MAX_BOARD_SPECIAL_TILES; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("maxBoardSpecialTiles")) r = Convert.ToInt32(arenaConfig.extraData["maxBoardSpecialTiles"]); return r; } }
        protected int ReplenishRate { get { int r = REPLENISH_RATE; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishRate")) r = Convert.ToInt32(arenaConfig.extraData["replenishRate"]); return r; } }
        protected float ReplenishChance { get { float r = REPLENISH_CHANCE; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishChance")) r = Convert.ToSingle(arenaConfig.extraData["replenishChance"]); return r; } }
        protected int InitialScore { get { int r = INITIAL_SCORE; if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("initialScore")) r = Convert.ToInt32(arenaConfig.extraData["initialScore"]); return r; } }

        /// <summary>
        /// Score for the next slot converted to BoardSpecial. It goes up by one for each
        /// conversion.
        /// </summary>
        private int nextBoardSpecialScore = 0;

        public CrystalCaveBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData)
                    : base(slotColors, slotValues, arenaConfig, extraData)
        {
            // Restores the persisted counter; a fresh board starts at InitialScore. With the
            // default of 2, the first converted slot scores 2 and the next scores 3.
            if (extraData != null && extraData.ContainsKey("nextBoardSpecialScore"))
                nextBoardSpecialScore = Convert.ToInt32(extraData["nextBoardSpecialScore"]);
            else
                nextBoardSpecialScore = InitialScore;
        }

        public CrystalCaveBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData)
                    : base(slots, cells, arenaConfig, extraData)
        {
            if (extraData != null && extraData.ContainsKey("nextBoardSpecialScore"))
                nextBoardSpecialScore = Convert.ToInt32(extraData["nextBoardSpecialScore"]);
            else
                nextBoardSpecialScore = InitialScore;
        }

        /// <summary>
        /// A slot is excluded if it is special, already BoardSpecial, or matches purple. When
        /// availablePoints is non-null, any point missing from that list is excluded too; null
        /// means no list limit.
        /// </summary>
        private bool IgnorePosition(int x, int y, List<Point> availablePoints = null)
        {
            return this[x, y].IsSpecial || (availablePoints != null && !availablePoints.Contains(new Point(x, y))) ||
                        this[x, y].value == SlotValueType.BoardSpecial || this[x, y].MatchesWithColor(SlotColor.Purple);
        }

        private List<Point> ConvertSlots(int amount, RandomWrapper random, List<Point> availablePoints = null)
        {
            List<Point> options = Where(
                (x, y) => !IgnorePosition(x, y, availablePoints)
            );
            // Returning early keeps highestY from staying at Int32.MaxValue when nothing
            // qualifies.
            if (options.Count == 0) return new List<Point>();
            // Despite its name, highestY ends up as the smallest y among the options. For options
            // at y 3, 5 and 3 it becomes 3.
            int highestY = Int32.MaxValue;
            foreach (Point point in options) if (highestY > point.y) highestY = point.y;
            // The first predicate marks options lying in that smallest-y row. The second marks
            // points that are not options at all.
            List<Point> points = GetSlotPrioritize(random, amount,
            (x, y) => y == highestY && options.Contains(new Point(x, y)),
            (x, y) => !options.Contains(new Point(x, y)));
            foreach (Point point in points)
            {
                // Builds a new SlotModel from the current slot, changes its value and score, and
                // writes it back through the indexer. The byte cast keeps only the low 8 bits in
                // an unchecked context, so a score of 256 would be stored as 0.
                SlotModel s = new SlotModel(this[point]);
                s.value = SlotValueType.BoardSpecial;
                s.score = (byte)nextBoardSpecialScore;
                nextBoardSpecialScore++;
                // The counter is written to extraData after every conversion, so a Clone taken
                // later resumes the sequence.
                extraData["nextBoardSpecialScore"] = nextBoardSpecialScore;
                this[point] = s;
            }
            return points;
        }

        public override BoardEventModel onMoveStart(GameLogic logic)
        {
            // AI simulations add no BoardSpecial slots and produce no event.
            if (logic.isAISimulation)
                return null;

            BoardEventModel boardEvent = new BoardEventModel();

            // LOGIC (fill new slots with board special, as long as there's less than max allowed on screen)
            int boardSpecialCount = Where(m => m.value == SlotValueType.BoardSpecial).Count;
            // Example: with a cap of 1 and one BoardSpecial already on the board, spaceLeft is 0
            // and nothing is converted.
            int spaceLeft = MaxBoardSpecialTiles - boardSpecialCount;
            // The float chance is passed as a whole percentage: the default 1f becomes 100, and
            // 0.35 becomes 35.
            if (spaceLeft > 0 && logic.Random.Chance((int)Math.Round(ReplenishChance * 100)))
            {
                // Converts at most the replenish rate, never more than the room left. A rate of 3
                // with spaceLeft 2 converts 2 slots.
                boardEvent.convertedSlots = ConvertSlots(Math.Min(ReplenishRate, spaceLeft), logic.Random, null);
            }
            // A non-null event is returned even when no conversion ran; convertedSlots is then
            // left unset.
            return boardEvent;
        }

        /// <summary>
        /// Copies every slot and cell through their copy constructors and puts extraData into a new
        /// dictionary whose values are shared. The clone keeps the same arenaConfig, and its
        /// constructor reads nextBoardSpecialScore back from the copied data.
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
            return new CrystalCaveBoard(newSlots, newCells, this.arenaConfig, newExtraData);
        }
    }
}
