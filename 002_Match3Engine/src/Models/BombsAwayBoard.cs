/*
 * Turns ordinary slots into bomb slots: a set number when the board is first filled, and after
 * each refill, with some chance, a few more among the refilled positions, up to a cap on bombs.
 * Tuning values come from arenaConfig.extraData when the key is present and fall back to the
 * constants otherwise. Both paths go through ConvertSlots, which stores copies of the chosen slots
 * with value Bomb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Utils;
using Match3Engine.Data;


namespace Match3Engine.Models
{
	public class BombsAwayBoard : BoardModel
	{		
		private const int INITIAL_SPECIAL_TILES = 2;
		private const int MAX_BOARD_SPECIAL_TILES = 5;
		private const int REPLENISH_RATE = 1;
		private const float REPLENISH_CHANCE = 0.6f;

		/// <summary>
		/// Read on every access and parsed through Convert, so a config entry stored as a string
		/// such as "3" also works.
		/// </summary>
		protected int InitialSpecialTiles
		{ get
			{
				int v = INITIAL_SPECIAL_TILES;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("initialSpecialTiles"))
					v = Convert.ToInt32(arenaConfig.extraData["initialSpecialTiles"]);
				return v;
			} }

		protected int MaxBoardSpecialTiles
		{ get
			{
				int v = MAX_BOARD_SPECIAL_TILES;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("maxBoardSpecialTiles"))
					v = Convert.ToInt32(arenaConfig.extraData["maxBoardSpecialTiles"]);
				return v;
			} }

		protected int ReplenishRate
		{ get
			{
				int v = REPLENISH_RATE;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishRate"))
					v = Convert.ToInt32(arenaConfig.extraData["replenishRate"]);
				return v;
			} }

		protected float ReplenishChance
		{ get
			{
				float v = REPLENISH_CHANCE;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishChance"))
					v = Convert.ToSingle(arenaConfig.extraData["replenishChance"]);
				return v;
			} }

		// ########## Constructor ##########
		public BombsAwayBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : 
			base (slotColors, slotValues, arenaConfig, extraData)
		{}

		public BombsAwayBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : 
			base (slots, cells, arenaConfig, extraData)
		{}

		// ##########  Override ##########
		/// <summary>
		/// Fills the board.
		/// </summary>
		/// <param name="logic">Logic.</param>
		public override void Fill(GameLogic logic)
		{
			base.Fill(logic);
			// Bombs are placed after the base fill, and no position list is passed, so the only
			// restriction added is that the slot is not already special.
			ConvertSlots(InitialSpecialTiles, logic.Random);
		}

		public override List<Point> RefillSlots(GameLogic logic, bool isChainReaction)
		{
			List<Point> chainReactionPositions = base.RefillSlots(logic, isChainReaction);

			// The fraction is scaled to a whole number out of 100 before the roll: the default 0.6
			// becomes 60.
			if (logic.Random.Chance ((int)Math.Round(ReplenishChance * 100))) {
				List<Point> bombsPositions = Where (m => m.value == SlotValueType.Bomb);
				List<Point> availablePoints = new List<Point> ();
				foreach (Point point in chainReactionPositions) {
					// A refilled position qualifies only if no existing bomb shares its column or
					// its row.
					if (bombsPositions.FindIndex (pos => pos.x == point.x || pos.y == point.y) == -1)
						availablePoints.Add (point);
				}

				// With defaults: cap 5, 3 bombs on the board, rate 1 and 4 qualifying points give
				// min(min(1, 2), 4) = 1 new bomb; with 5 or more bombs nothing is added.
				int specialTilesToAdd = MaxBoardSpecialTiles - bombsPositions.Count;
				if (specialTilesToAdd > 0 && availablePoints.Count > 0)
					ConvertSlots (Math.Min (Math.Min (ReplenishRate, specialTilesToAdd), availablePoints.Count), logic.Random, availablePoints);
			}
			return chainReactionPositions;
		}

		// ########## Util method ##########
		/// <summary>
		/// Convert slots
		/// </summary>
		/// <returns>The slots.</returns>
		/// <param name="amount">Amount.</param>
		private List<Point> ConvertSlots(int amount, RandomWrapper random, List<Point> availablePoints = null)
		{
			// The second predicate flags slots that are already special and, when a list is given,
			// slots outside it; the first flags nothing.
			List<Point> positions = GetSlotPrioritize(random, amount, (x, y) => false, (x, y) => 
				this[x,y].IsSpecial || (availablePoints != null && !availablePoints.Contains(new Point(x, y))));
			
			SlotModel slot;
			foreach (Point p in positions) {
				// The slot is copied and the copy stored back, so existing references to the old
				// SlotModel keep the old value.
				slot = new SlotModel(this[p]){ value = SlotValueType.Bomb };
				this[p] = slot;
			}
			return positions;
		}


		// ####### CLONE #######
		public override BoardModel Clone()
		{
			SlotModel[,] slotsClone = new SlotModel[Columns, Rows];
			CellModel[,] cellsClone = new CellModel[Columns, Rows];
			for (int i = 0; i < Rows; ++i)
			{
				for (int j = 0; j < Columns; ++j)
				{
					slotsClone[j, i] = new SlotModel(slots[j, i]);
					cellsClone[j, i] = new CellModel(cells[j, i]);
				}
			}

			// Slots and cells are copied one by one, extraData gets a new dictionary with the same
			// entries, and arenaConfig is shared with the original.
			Dictionary<string, object> extraDataClone = new Dictionary<string, object>(extraData);

			return new BombsAwayBoard(slotsClone, cellsClone, arenaConfig, extraDataClone);
		}
	}
}
