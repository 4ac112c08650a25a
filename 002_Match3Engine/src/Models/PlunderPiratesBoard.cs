/*
 * Places chest tiles: board-special slots with no color that cannot be matched or damaged and
 * carry a bonus score. Fill places ChestTilesCount chests. RefillSlots tops up the count on a
 * configured turn or by chance, using refilled positions in columns without a chest. At the end of
 * each move, onMoveEnd destroys every chest that has reached the bottom row. Chest positions are
 * also kept out of the default shuffle.
 */
using Match3Engine.Data;
using Match3Engine.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match3Engine.Models
{
	public class PlunderPiratesBoard : BoardModel
	{
		const int CHEST_TILES_COUNT = 1;
		const int SCORE_BONUS_PER_HIT = 10;
		/// <summary>
		/// With the default -1, replenishing depends on logic.CurrentTurn equalling -1 or on the
		/// chance roll.
		/// </summary>
		const int REPLENISH_AT_TURN = -1;
		const int REPLENISH_RATE = 1;
		/// <summary>
		/// A zero default chance becomes Chance(0) unless "replenishChance" is configured.
		/// </summary>
		const float REPLENISH_CHANCE = 0f;

		/// <summary>
		/// Uses the "chestTilesCount" value from extraData when present, otherwise 1. The other
		/// properties follow the same pattern with their own keys.
		/// </summary>
		protected int ChestTilesCount
		{
			get
			{
				int result = CHEST_TILES_COUNT;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("chestTilesCount"))
					result = Convert.ToInt32(arenaConfig.extraData["chestTilesCount"]);
				return result;
			}
		}

		protected int ScoreBonusPerHit
		{
			get
			{
				int result = SCORE_BONUS_PER_HIT;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("scoreBonusPerHit"))
					result = Convert.ToInt32(arenaConfig.extraData["scoreBonusPerHit"]);
				return result;
			}
		}

		protected int ReplenishAtTurn
		{
			get
			{
				int result = REPLENISH_AT_TURN;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("replenishAtTurn"))
					result = Convert.ToInt32(arenaConfig.extraData["replenishAtTurn"]);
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

		public PlunderPiratesBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slotColors, slotValues, arenaConfig, extraData)
		{
		}

		public PlunderPiratesBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slots, cells, arenaConfig, extraData)
		{
		}

		public override void Fill(GameLogic logic)
		{
			base.Fill(logic);

			ConvertSlots(ChestTilesCount, logic.Random);
		}

		public override List<Point> RefillSlots(GameLogic logic, bool isChainReaction)
		{
			List<Point> positions = base.RefillSlots(logic, isChainReaction);

			// Either the configured turn or the percentage roll triggers a top-up. Example: 0.25
			// becomes Math.Round(25.0) = 25.
			if (logic.CurrentTurn == ReplenishAtTurn || logic.Random.Chance((int) Math.Round(ReplenishChance * 100f)))
			{
				List<Point> chestPositions = Where((m) => m.value == SlotValueType.BoardSpecial);
				List<Point> availablePoints = new List<Point>();

				foreach (var point in positions)
				{
					// A refilled point qualifies only if no chest already sits in its column.
					if (chestPositions.FindIndex((pos) => pos.x == point.x) == -1)
						availablePoints.Add(point);
				}

				int needToSpawn = ChestTilesCount - chestPositions.Count;

				if (needToSpawn > 0 && availablePoints.Count > 0)
					ConvertSlots(Math.Min(Math.Min(ReplenishRate, needToSpawn), positions.Count), logic.Random, availablePoints);
			}

			return positions;
		}

		/// <summary>
		/// Scans only the bottom row, Rows - 1. All chests found there are destroyed together as
		/// one manual combo anchored on the first one. A non-null event is returned only when a
		/// chest was destroyed.
		/// </summary>
		public override BoardEventModel onMoveEnd(GameLogic logic)
		{
			List<Point> chestPositions = new List<Point>();

			for (int x = 0; x < Columns; x++)
			{
				Point position = new Point(x, Rows - 1);

				if (this[position].value == SlotValueType.BoardSpecial)
					chestPositions.Add(position);
			}

			if (chestPositions.Count > 0)
			{
				ComboModel combo = new ComboModel(ComboType.Manual, chestPositions, chestPositions[0]);
				logic.DestroyMatches(combo);
				return new BoardEventModel();
			}

			return null;
		}

		List<Point> ConvertSlots(int amount, RandomWrapper random, List<Point> availablePoints = null)
		{
			// Rules out slots that are already special or lie outside availablePoints when a list
			// is given.
			var pos = GetSlotPrioritize(random, amount, (x, y) => false, (x, y) => this[x, y].IsSpecial || (availablePoints != null && !availablePoints.Contains(new Point(x, y))));

			foreach (Point p in pos)
			{
				// Chest settings: no color and not matchable, damageable or auto-destructing. Its
				// score is ScoreBonusPerHit, default 10.
				SlotModel m = new SlotModel(this[p])
				{
					color = SlotColor.None,
					value = SlotValueType.BoardSpecial,
					damageable = false,
					autoDestruct = false,
					canBeMatched = false,
					score = (byte) ScoreBonusPerHit
				};
				this[p] = m;
			}

			return pos;
		}

		/// <summary>
		/// Returns the position of every board-special slot, scanning row by row.
		/// </summary>
		protected override List<Point> DefaultShuffleIgnorePoints()
		{
			List<Point> result = new List<Point>();

			for (int y = 0; y < Rows; y++)
			{
				for (int x = 0; x < Columns; x++)
				{
					if (this[x, y].value == SlotValueType.BoardSpecial)
						result.Add(new Point(x, y));
				}
			}

			return result;
		}

		/// <summary>
		/// Slots and cells are copied one by one and extraData goes into a new dictionary.
		/// arenaConfig is shared.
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

			return new PlunderPiratesBoard(newSlots, newCells, arenaConfig, newExtraData);
		}
	}
}
