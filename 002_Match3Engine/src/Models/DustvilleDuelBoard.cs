/*
 * Board variant that turns some slots into BoardSpecial slots carrying a score bonus, and shapes
 * how their effect and manual combos play out. At game start it converts WantedTilesCount slots.
 * At each turn start it may top the board back up by at most ReplenishRate slots, after a
 * percentage roll. When a BoardSpecial effect fires, it picks WantedShoots positions plus its own
 * position. Before combos are destroyed, it keeps manual combo origins out of the other combos and
 * defers falling. Every tunable is read from arenaConfig.extraData on each access, with a constant
 * fallback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Models
{
    public class DustvilleDuelBoard : BoardModel
    {
        /// <summary>
        /// These constants are used when extraData lacks the matching key; with REPLENISH_CHANCE at
        /// 0f, the default turn-start roll is Chance(0).
        /// </summary>
        private const int WANTED_TILES_COUNT = 2;
        private const int SCORE_BONUS_PER_HIT = 4;
        private const int REPLENISH_RATE = 1;
        private const float REPLENISH_CHANCE = 0f;
        private const int WANTED_SHOOTS = 4;

        /// <summary>
        /// Each property here needs arenaConfig to be set. Convert.ToInt32 rounds a stored double
        /// to even, so 2.5 gives 2 and 3.5 gives 4, and it throws on text that isn't a number.
        /// </summary>
        protected int WantedTilesCount 
        { 
            get 
            { 
                int tilesCount = WANTED_TILES_COUNT;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("wantedTilesCount"))
                    tilesCount = System.Convert.ToInt32(arenaConfig.extraData["wantedTilesCount"]);
                return tilesCount;
            } 
        }

        protected int ScoreBonusPerHit 
        { 
            get 
            { 
                int bonus = SCORE_BONUS_PER_HIT;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("scoreBonusPerHit"))
                    bonus = System.Convert.ToInt32(arenaConfig.extraData["scoreBonusPerHit"]);
                return bonus;
            } 
        }

        protected int ReplenishRate 
        { 
            get 
            { 
                int rate = REPLENISH_RATE;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishRate"))
                    rate = System.Convert.ToInt32(arenaConfig.extraData["replenishRate"]);
                return rate;
            } 
        }

        /// <summary>
        /// Holds a fraction that onTurnStart scales to a whole percent, so 0.3 becomes a Chance(30)
        /// roll.
        /// </summary>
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

        protected int WantedShoots
        {
            get 
            { 
                int shoots = WANTED_SHOOTS;
                if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("wantedShoots"))
                    shoots = System.Convert.ToInt32(arenaConfig.extraData["wantedShoots"]);
                return shoots;
            }
        }


        /// <summary>
        /// Both constructors only forward to BoardModel; Clone uses the slot-and-cell form.
        /// </summary>
        public DustvilleDuelBoard(SlotColor[,] slotColors,
                             SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary<string, object> extraData) : base(slotColors, slotValues, config, extraData) { }

        public DustvilleDuelBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config, Dictionary<string, object> extraData) : base(slots,cells, config, extraData) { }

        #region BoardModel Implementation
        /// <summary>
        /// There is no roll here: the full WantedTilesCount is converted on every start, and the
        /// positions are reported in convertedSlots.
        /// </summary>
        public override BoardEventModel onGameStart(GameLogic logic)
        {
            BoardEventModel eventInfo = new BoardEventModel();
            eventInfo.convertedSlots = convertToWanted (WantedTilesCount, logic.Random);
            return eventInfo;
        }

        public override BoardEventModel onTurnStart(GameLogic logic)
        {
            BoardEventModel eventInfo = new BoardEventModel();
            int wantedSlots = this.Where (m => m.value == SlotValueType.BoardSpecial).Count;

            int numberOfWantedTilesMissing = WantedTilesCount - wantedSlots;

            // Tops the board up only when it is short and the roll passes, converting at most
            // ReplenishRate slots. With a target of 2, none present and a rate of 1, it adds one
            // now and one on a later turn if that roll passes. Otherwise convertedSlots stays
            // null.
            if (numberOfWantedTilesMissing > 0 && logic.Random.Chance((int)Math.Round(ReplenishChance*100))) 
            {
                eventInfo.convertedSlots = convertToWanted (Math.Min(ReplenishRate, numberOfWantedTilesMissing), logic.Random);
            }

            return eventInfo;
        }

        public override List<Point> GetAreaOfBoardSpecialEffect(GameLogic logic, Point position, List<Point> positionsToDestroy)
        {
            // The predicate flags special slots, BoardSpecial slots and positions already in
            // positionsToDestroy. The triggering position is appended after the picks.
            List<Point> slots = GetSlotPrioritize(logic.Random, WantedShoots,
                (x, y) => false,
                (x,y) => this[x,y].IsSpecial || this[x, y].value == SlotValueType.BoardSpecial || positionsToDestroy.Contains(new Point(x, y)));

            slots.Add(position);

            return slots;
        }

        /// <summary>
        /// Changes the passed list and its combos in place, and returns that same list.
        /// </summary>
        public override List<ComboModel> BeforeCombosDestroy(GameLogic logic, List<ComboModel> combosToDestroy, out bool deferFallPieces)
        {
            deferFallPieces = false;

            List<Point> originsManuals = new List<Point>();
            foreach (ComboModel combo in combosToDestroy)
                if (combo.type == ComboType.Manual)
                    originsManuals.Add(combo.origin);

            // With no manual combo, nothing changes and deferFallPieces stays false.
            if (originsManuals.Count == 0)
                return combosToDestroy;

            deferFallPieces = true;

            List<ComboModel> comboRemove = new List<ComboModel>();

            // Strips every manual origin from each non-manual combo, so that point belongs only to
            // its manual combo; a row combo sharing one manual origin shrinks by one point.
            foreach (ComboModel combo in combosToDestroy) 
            {
                if (combo.type == ComboType.Manual)
                    continue;

                List<Point> positionExclude = new List<Point>();
                foreach (Point position in combo) {
                    if (originsManuals.Contains(position))
                        positionExclude.Add(position);
                }

                foreach (Point position in positionExclude)
                    combo.positions.Remove(position);

                if (combo.positions.Count == 0) 
                    comboRemove.Add(combo);
            }

            // Empty combos are dropped after the loop, because List<T> throws
            // InvalidOperationException if it is changed while a foreach walks it.
            foreach (ComboModel combo in comboRemove) 
                combosToDestroy.Remove(combo);
                        
            return combosToDestroy;
        }
        #endregion

        #region Auxiliary Methods
        /// <summary>
        /// The predicate flags special slots, existing BoardSpecial slots and slots that don't
        /// match orange; the method returns the positions it converted.
        /// </summary>
        private List<Point> convertToWanted(int count, RandomWrapper random)
        {
            List<Point> slots = GetSlotPrioritize(random, count, 
                (x, y) => false,
                (x, y) => this[x, y].IsSpecial || this[x, y].value == SlotValueType.BoardSpecial || !this[x, y].MatchesWithColor(SlotColor.Orange));

            List<Point> slotsConverted = new List<Point>();
            foreach(Point position in slots)
            {
                // Stores a new SlotModel built from the current one in place of the old reference.
                // The score cast to byte wraps outside 0–255 in the default unchecked context, so
                // 260 becomes 4.
                SlotModel slot = new SlotModel(this[position.x, position.y])
                { 
                    value = SlotValueType.BoardSpecial,
                    score = (byte)ScoreBonusPerHit
                };

                slotsConverted.Add(position);

                this[position.x, position.y] = slot;
            }

            return slotsConverted;
        }
        #endregion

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
            // Slots and cells are copied one by one. extraData gets a new dictionary that shares
            // its values, and arenaConfig stays the same object. A null extraData makes this
            // constructor throw ArgumentNullException.
            Dictionary<string, object> clonedExtraData = new Dictionary<string, object>(extraData);

            return new DustvilleDuelBoard (clonedSlots, clonedCells, this.arenaConfig, clonedExtraData);
        }
    }
}
