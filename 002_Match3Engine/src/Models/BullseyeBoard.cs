/*
 * Keeps bullseye cells at the board's centre, and also at the quarter and three-quarter points
 * when middleOnly is off, and pays a stored bonus when a combo covers one. Each position's bonus
 * lives in extraData under a key built from its coordinates, so it survives Clone. onMoveStart
 * converts the positions to bullseyes and restores a spent bonus, onMoveEnd grows unspent bonuses
 * after a plain swap, and BeforeCombosDestroy adds the bonus to slot and combo score and stores 0.
 * With defaults 5 and 5: two swaps without a hit raise the bonus to 15, a hit pays 15 and stores
 * 0, and the next move start sets 5 again.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Utils;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class BullseyeBoard : BoardModel
	{
		private const int INITIAL_SCORE = 5;
		private const int SCORE_INCREASE = 5;
		private const bool MIDDLE_ONLY = true;

		protected int InitialScore
		{ get
			{
				int v = INITIAL_SCORE;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("initialScore"))
					v = Convert.ToInt32(arenaConfig.extraData["initialScore"]);
				return v;
			} }

		protected int ScoreIncrease
		{ get
			{
				int v = SCORE_INCREASE;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("scoreIncrease"))
					v = Convert.ToInt32(arenaConfig.extraData["scoreIncrease"]);
				return v;
			} }

		protected bool MiddleOnly
		{ get
			{
				bool v = MIDDLE_ONLY;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("middleOnly"))
					v = Convert.ToBoolean(arenaConfig.extraData["middleOnly"]);
				return v;
			} }

		public int BoardSpecialScore(Point pos)
		{
			// A position with no stored entry reports InitialScore, not 0.
			if (extraData != null && extraData.ContainsKey(BoardSpecialScoreKey(pos)))
				return Convert.ToInt32(extraData[BoardSpecialScoreKey(pos)]);
			return InitialScore;
		}

		private void SetBoardSpecialScore(Point pos, int val)
		{
			extraData[BoardSpecialScoreKey(pos)] = val;
		}

		private string BoardSpecialScoreKey(Point pos)
		{
			return string.Format("boardSpecialScore_{0}_{1}", pos.x, pos.y);
		}

		private List<Point> BoardSpecialPositions
		{ get {
				// Integer division picks the centre: an 8x8 board gives (4,4), and with middleOnly
				// off also (2,2) and (6,6); on 9 columns 9/4.0 = 2.25 and 6.75 truncate to 2 and
				// 6.
				List<Point> availablePoints = new List<Point> () { new Point (Columns / 2, Rows / 2)};
				if (!MiddleOnly)
				{
					availablePoints.Add(new Point((int)(Columns / 4.0f), (int)(Rows / 4.0f)));
					availablePoints.Add(new Point((int)(Columns / 4.0f * 3), (int)(Rows / 4.0f * 3)));
				}
				return availablePoints;
			} }

		// ########## Constructor ##########
		public BullseyeBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary<string, object> extraData) : base (slotColors, slotValues, config, extraData)
		{	
		}

		public BullseyeBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config, Dictionary<string, object> extraData) : base (slots, cells, config, extraData)
		{		
		}

		// ########## Override ##########
		public override BoardEventModel onMoveStart (GameLogic logic)
		{
			BoardEventModel boardEvent = new BoardEventModel();
			boardEvent.convertedCells = convertCellsToBullseye(logic.Random);
			return boardEvent;
		}

		public override BoardEventModel onMoveEnd (GameLogic logic)
		{
			// Only a swap with neither ability used this move grows the bonus; a missing entry or
			// a stored 0 (spent) is left alone until onMoveStart restores it.
			if (!logic.CurrentPlayer.IsAbilityUsedThisMove && !logic.CurrentPlayer.IsBoardAbilityUsedThisMove && logic.isPerformedSwap)
			{
				// Cell increase score
				foreach (Point specialPosition in BoardSpecialPositions)
					if (GetCell (specialPosition).cellType == CellType.Bullseye)
					if (extraData.ContainsKey(BoardSpecialScoreKey(specialPosition)) && BoardSpecialScore(specialPosition) != 0)
						SetBoardSpecialScore(specialPosition, BoardSpecialScore(specialPosition) + ScoreIncrease);
			}
			return null;
		}

		public override List<ComboModel> BeforeCombosDestroy(GameLogic logic, List<ComboModel> combosToDestroy, out bool deferFallPieces)
		{
			deferFallPieces = false;

			List<ConvertSlotModel> slots = new List<ConvertSlotModel>();
			List<ConvertCellModel> cells = new List<ConvertCellModel>();
			foreach (ComboModel combo in combosToDestroy)
			{
				// Combos from the UFOBeam ability skip the bonus, so the stored score stays
				// unspent.
				if (combo.isAbility && combo.specialAbilityType == SpecialAbilityType.UFOBeam)
					continue;

				foreach (Point point in combo.positions)
				if (GetCell (point).cellType == CellType.Bullseye)
				{
					// The slot keeps its own score plus the bonus, and the combo score then grows
					// by that whole slot score.
					this[point] = new SlotModel(this[point]) { score = (byte)(this[point].score + BoardSpecialScore (point)) };
					combo.Score += this[point].score;
					slots.Add(new ConvertSlotModel(this[point], point));
					cells.Add(new ConvertCellModel(GetCell(point), point));
					// Storing 0 marks the bonus as spent, so onMoveEnd will not grow it.
					SetBoardSpecialScore(point, 0);
				}
			}

			if (slots.Count > 0)
				logic.ConvertSlots(new ConversionModel (slots, ConversionOrigin.ScoreOnly));
			if (cells.Count > 0)
				logic.ConvertCells(new CellsConversionModel (cells));

			return combosToDestroy;
		}

		// ######### UTIL METHOD ##########

		private CellsConversionModel convertCellsToBullseye(RandomWrapper random)
		{	
			List<Point> bullseyesPositions = BoardSpecialPositions;

			List<ConvertCellModel> convertedCells = new List<ConvertCellModel>();
			foreach (Point bullseyesPosition in bullseyesPositions) {
				SetCell (bullseyesPosition, new CellModel (GetCell (bullseyesPosition)) { cellType = CellType.Bullseye });
				convertedCells.Add (new ConvertCellModel (GetCell (bullseyesPosition), bullseyesPosition));
				// Values above InitialScore are kept so growth carries across moves; a spent 0 is
				// reset to InitialScore.
				if (!(BoardSpecialScore (bullseyesPosition) > InitialScore))
					SetBoardSpecialScore (bullseyesPosition, InitialScore);
			}
			return new CellsConversionModel (convertedCells);
		}

		private bool BullseyeMissing()
		{
			// True when any bullseye position holds a cell of another type.
			foreach (Point point in BoardSpecialPositions)
				if (GetCell(point).cellType != CellType.Bullseye)
					return true;
			return false;
		}
			
		// Clone this instance
		public override BoardModel Clone ()
		{
			SlotModel[,] slotsClone = new SlotModel[Columns, Rows];
			CellModel[,] cellsClone = new CellModel[Columns, Rows];
			for (int i = 0; i < Rows; ++i) {
				for (int j = 0; j < Columns; ++j) {
					slotsClone [j, i] = new SlotModel (slots [j, i]);
					cellsClone [j, i] = new CellModel (cells [j, i]);
				}
			}

			Dictionary<string, object> extraDataClone = new Dictionary<string, object>(extraData);

			return new BullseyeBoard (slotsClone, cellsClone, arenaConfig, extraDataClone);
		}
	}
}
