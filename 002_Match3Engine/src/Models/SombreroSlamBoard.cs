/*
 * Turns some slots of the needed colors into board-special chili tiles. When the current player's
 * non-manual matches have collected one chili of each needed color, onMoveEnd clears that progress
 * and runs Fiesta. Fiesta destroys a plus shape around several random points. Fill also places
 * fixed red slots, which cannot be moved or matched, in the top three rows of the first and last
 * columns.
 */
using Match3Engine.Data;
using Match3Engine.Utils;
using System;
using System.Collections.Generic;

namespace Match3Engine.Models
{
	public class SombreroSlamBoard : BoardModel
	{
		const float CHILI_FREQUENCY = 0.5f;

		/// <summary>
		/// Cache filled on the first read of NeededColors and reused afterwards.
		/// </summary>
		List<SlotColor> neededColors;

		/// <summary>
		/// Default needed colors, used when extraData has no "neededColors" entry.
		/// </summary>
		List<SlotColor> NEEDED_COLORS = new List<SlotColor>() { SlotColor.Yellow, SlotColor.Blue, SlotColor.Purple };

		protected float ChiliFrequency
		{
			get
			{
				float result = CHILI_FREQUENCY;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("chiliFrequency"))
					result = Convert.ToSingle(arenaConfig.extraData["chiliFrequency"]);
				return result;
			}
		}

		/// <summary>
		/// Without config the cache points at the default list itself. With config, the
		/// comma-separated names are parsed as enum values, e.g. "Yellow,Blue" gives two colors.
		/// Enum.Parse throws on a name that is not a SlotColor.
		/// </summary>
		public List<SlotColor> NeededColors
		{
			get
			{
				if (neededColors == null)
				{
					neededColors = NEEDED_COLORS;
					if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("neededColors"))
					{
						neededColors = new List<SlotColor>();
						string[] neededColorStrings = Convert.ToString(arenaConfig.extraData["neededColors"]).Split(new char[] { ',' });
						foreach (var neededColor in neededColorStrings)
							neededColors.Add((SlotColor) Enum.Parse(typeof(SlotColor), neededColor));
					}
				}
				return neededColors;
			}
		}

		public SombreroSlamBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slotColors, slotValues, arenaConfig, extraData)
		{
		}

		public SombreroSlamBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig arenaConfig, Dictionary<string, object> extraData) : base(slots, cells, arenaConfig, extraData)
		{
		}

		public override void Fill(GameLogic logic)
		{
			base.Fill(logic);

			//adding uncoverable tiles
			foreach (int x in new int[] { 0, Columns - 1 })
			{
				// Rows 0 to 2 of columns 0 and Columns - 1 become red slots that cannot be
				// damaged, matched, moved or auto-destroyed.
				foreach (int y in new int[] { 0, 1, 2 })
				{
					this[x, y] = new SlotModel(SlotColor.Red) {
						damageable = false,
						canBeMatched = false,
						movable = false,
						autoDestruct = false
					};
				}
			}

			//set up special slots
			CreateChiliSlots(logic, GetAll());
		}

		public override List<Point> RefillSlots(GameLogic logic, bool isChainReaction)
		{
			List<Point> positions = base.RefillSlots(logic, isChainReaction);

			CreateChiliSlots(logic, positions);

			return positions;
		}

		void CreateChiliSlots(GameLogic logic, List<Point> availablePositions)
		{
			availablePositions.ForEach((p) => {
				// The random roll happens for every position before the color test, so each
				// position uses up one roll.
				if (logic.Random.Chance((int) (ChiliFrequency * 100)) && NeededColors.Contains(this[p].color))
				{
					this[p] = new SlotModel(this[p]) {
						value = SlotValueType.BoardSpecial
					};
				}
			});
		}

		/// <summary>
		/// Only non-manual combos count, so Fiesta's manual combos add nothing. The test uses
		/// originalValue, and each needed color is added to Collected at most once. deferFallPieces
		/// is always false and the list is returned unchanged.
		/// </summary>
		public override List<ComboModel> BeforeCombosDestroy(GameLogic logic, List<ComboModel> combosToDestroy, out bool deferFallPieces)
		{
			deferFallPieces = false;

			foreach (var combo in combosToDestroy)
			{
				if (combo.type != ComboType.Manual)
				{
					foreach (Point p in combo)
					{
						if (this[p].originalValue == SlotValueType.BoardSpecial && NeededColors.Contains(this[p].color) && !logic.CurrentPlayer.Collected.Contains((int) this[p].color))
							logic.CurrentPlayer.Collected.Add((int) this[p].color);
					}
				}
			}

			return combosToDestroy;
		}

		public override BoardEventModel onMoveEnd(GameLogic logic)
		{
			// The count alone decides, e.g. three needed colors and three collected. Collected is
			// cleared before Fiesta runs.
			if (logic.CurrentPlayer.Collected.Count == NeededColors.Count)
			{
				logic.CurrentPlayer.Collected.Clear();
				Fiesta(logic);
				return new BoardEventModel();
			}

			return null;
		}

		public void Fiesta(GameLogic logic)
		{
			// Picks one point per needed color with no slot excluded. Each point becomes a manual
			// combo of the GetPlus positions around it, and all combos are destroyed in one call.
			List<Point> availablePoints = GetSlotPrioritize(logic.Random, NeededColors.Count, (x, y) => false, (x, y) => false);

			List<ComboModel> combosToDestroy = new List<ComboModel>();
			foreach (var p in availablePoints)
				combosToDestroy.Add(new ComboModel(ComboType.Manual, GetPlus(p, true, true), p));

			logic.DestroyMatches(combosToDestroy);
		}

		/// <summary>
		/// Slots and cells are copied one by one and extraData goes into a new dictionary. The
		/// cached neededColors is not carried over.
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
			return new SombreroSlamBoard(newSlots, newCells, arenaConfig, newExtraData);
		}
	}
}
