/*
 * Board variant that, after the base fill and after each refill, may replace positions with copies
 * that have hitPoints 2 and a value drawn from Normal, Cactus, Full or Horseshoe. It caps the
 * board-wide count of slots with hitPoints above 1 at FrozenTilesCount. The cap and the
 * per-position chance come from arenaConfig.extraData, with constant fallbacks.
 */
using System.Linq;
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
    public class FrozenFeudBoard : BoardModel
    {
        /// <summary>
        /// These are the fallbacks when extraData lacks the keys: a cap of 3 and a 0 chance.
        /// </summary>
        private const int FROZEN_TILES_COUNT = 3;
        private const float REPLENISH_CHANCE = 0f;

        protected int FrozenTilesCount 
        { 
            get 
            { 
                int tilesCount = FROZEN_TILES_COUNT;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("frozenTilesCount"))
                    tilesCount = System.Convert.ToInt32(arenaConfig.extraData["frozenTilesCount"]);
                return tilesCount;
            } 
        }

        protected float ReplenishChance
        {
            get
            {
                float chance = REPLENISH_CHANCE;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishChance"))
                    chance = System.Convert.ToSingle(arenaConfig.extraData["replenishChance"]);
                return chance;
            }
        }

        public FrozenFeudBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slotColors, slotValues, arenaConfig, extraData) { }

        public FrozenFeudBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slots, cells, arenaConfig, extraData) { }

        /// <summary>
        /// Frozen slots are placed only after base.Fill has populated the board, and every position
        /// from GetAll() is a candidate.
        /// </summary>
        public override void Fill(GameLogic logic)
        {
            base.Fill(logic);   
            CreateFrozenSlots(logic, GetAll());
        }

        /// <summary>
        /// Only the positions that the base refill returned are candidates, and that list is what
        /// this method returns.
        /// </summary>
        public override List<Point> RefillSlots(GameLogic logic, bool isChainReaction)
        {
        	List<Point> availablePositions = base.RefillSlots(logic, isChainReaction);
            CreateFrozenSlots(logic, availablePositions);
            return availablePositions;
        }

        /// <summary>
        /// Copies the same way as DustvilleDuelBoard.Clone: new slots and cells per position, a new
        /// extraData dictionary with shared values, and the same arenaConfig.
        /// </summary>
        public override BoardModel Clone()
        {
            SlotModel[,] clonedSlots = new SlotModel[Columns, Rows];
            CellModel[,] clonedCells = new CellModel[Columns, Rows];
            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    clonedSlots[x, y] = new SlotModel(this.slots[x, y]);
                    clonedCells[x, y] = new CellModel(this.cells[x, y]);
                }
            }
            Dictionary<string, object> clonedExtraData = new Dictionary<string, object>(extraData);

            return new FrozenFeudBoard (clonedSlots, clonedCells, this.arenaConfig, clonedExtraData);
        }

        #region Auxiliary Methods
        private List<Point> CreateFrozenSlots(GameLogic logic, List<Point> availablePositions)
        {
            // Counts the slots that already have hitPoints above 1, so the cap covers the whole
            // board: with a cap of 3 and 2 present, at most one more is made.
            int frozenSlotCount = this.Count(slot => slot.hitPoints > 1);

            List<Point> slotsConverted = new List<Point>();
            // Shuffling randomises which positions get the first rolls, which matters once the cap
            // stops further conversions.
            if (availablePositions.Count > 1) availablePositions = availablePositions.Shuffle(logic.Random);
            availablePositions.ForEach (
                (Point p) => 
                { 
                    // This return only leaves the current lambda call; ForEach keeps going, and
                    // each later call returns at once.
                    if (frozenSlotCount >= FrozenTilesCount) return;
                    // The chance is truncated here, not rounded: 0.257 gives 25, whereas
                    // DustvilleDuelBoard rounds it to 26.
                    if (logic.Random.Chance ((int)(ReplenishChance * 100))) 
                    {
						// Builds a new SlotModel from the current one instead of editing it in
						// place; Sample picks one of the four values using the game's random
						// source.
						SlotModel slot = new SlotModel(this[p.x, p.y]){ value = new List<SlotValueType>(){
							SlotValueType.Normal,SlotValueType.Cactus,SlotValueType.Full,SlotValueType.Horseshoe
						}.Sample(logic.Random), hitPoints = 2 };
                        slotsConverted.Add(p);
                        this[p.x, p.y] = slot;
                        frozenSlotCount++;
                    } 
                }
            );
            return slotsConverted;
        }
        #endregion
    }
}
