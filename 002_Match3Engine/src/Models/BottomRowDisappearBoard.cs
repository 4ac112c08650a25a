/*
 * Clears the bottom row twice when the last move of a turn ends, and while that sequence runs,
 * zeroes the score of every slot a combo destroys. A flag in extraData links the hooks:
 * onTurnStart sets it, onMoveEnd consumes it once no moves remain, and BeforeCombosDestroy zeroes
 * scores only while it is unset.
 */
using Match3Engine.Data;
using System;
using System.Collections.Generic;

namespace Match3Engine.Models
{
	public class BottomRowDisappearBoard : BoardModel
	{
		public BottomRowDisappearBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary<string, object> extraData) : base (slotColors, slotValues, config, extraData)
		{		
		}

		public BottomRowDisappearBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config, Dictionary<string, object> extraData) : base (slots, cells, config, extraData)
		{		
		}

		// ------- Variables -------
		public bool FireOnLastMoveEnd { 
			// A missing key reads as false, so scores are also zeroed until the first onTurnStart
			// sets the flag.
			get { return extraData.ContainsKey("fireOnLastMoveEnd") && Convert.ToBoolean(extraData["fireOnLastMoveEnd"]); }
			private set { extraData["fireOnLastMoveEnd"] = value; }
		}


		// ------- Override -------
		public override BoardEventModel onTurnStart(GameLogic logic)
		{
			FireOnLastMoveEnd = true;
			return null;
		}

		public override BoardEventModel onMoveEnd (GameLogic logic)
		{
			if (logic.Moves == 0 && FireOnLastMoveEnd)
			{
				FireOnLastMoveEnd = false;
				logic.CurrentPlayer.Model.isAbilityUsedThisMove = true;

				List<ConvertSlotModel> slots = new List<ConvertSlotModel>();

				// Do it twice
				int i = 1;
				Action pass = null;
				// The lambda refers to itself through pass, so DestroyMatches can run it again as
				// its continuation.
				pass = () =>
				{
					List<Point> bottomRow = GetRow(new Point(0, Rows - 1));

					foreach (Point point in bottomRow)
					{
						this[point] = new SlotModel(this[point])	{ value = SlotValueType.Normal, score = 0 };
						// slots is declared outside the lambda, so the second conversion list
						// still holds the first pass's entries as well.
						slots.Add(new ConvertSlotModel(this[point], point, ConvertType.Both));
					}			
					logic.ConvertSlots(new ConversionModel (slots, ConversionOrigin.ModelOnly, SpecialAbilityType.None, () => {
						// i is shared by both passes: the first callback sees 1, hands pass on and
						// leaves i at 2; the second sees 2 and passes null, ending after two
						// clears.
						logic.DestroyMatches (new ComboModel (ComboType.ComboRow, bottomRow, bottomRow [0]), 0, i++ < 2 ? pass : null);
					}));
				};
				pass();

				return new BoardEventModel();
			}
			return null;
		}

		public override List<ComboModel> BeforeCombosDestroy(GameLogic logic, List<ComboModel> combosToDestroy, out bool deferFallPieces)
		{
			deferFallPieces = false;
			if (!FireOnLastMoveEnd)
			{
				List<ConvertSlotModel> s = new List<ConvertSlotModel>();
				foreach (ComboModel combo in combosToDestroy)
				{
					foreach (Point point in combo.positions)
					{
						// Each destroyed slot is stored with score 0 and reported as a score-only
						// conversion, so the cascade adds nothing to the score.
						this[point] = new SlotModel(this[point]) { score = 0 };
						s.Add(new ConvertSlotModel(this[point], point));
					}
				}

				logic.ConvertSlots(new ConversionModel (s, ConversionOrigin.ScoreOnly));
			}
			return combosToDestroy;
		}


		public override BoardModel Clone()
		{
			SlotModel[,] slotsClone = new SlotModel[Columns, Rows];
			CellModel[,] cellsClone = new CellModel[Columns, Rows];
			for (int i = 0; i < Rows; ++i)
			{
				for (int j = 0; j < Columns; ++j)
				{
					slotsClone[j,i] = new SlotModel(slots[j,i]);
					cellsClone[j,i] = new CellModel(cells[j,i]);
				}
			}

			Dictionary<string, object> extraDataClone = new Dictionary<string, object>(extraData);

			return new BottomRowDisappearBoard(slotsClone, cellsClone, arenaConfig, extraDataClone);
		}

	}
}
