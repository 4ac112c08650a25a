/*
 * Keeps up to a capped number of ExtraMove cells on the board and reports which combo used one up.
 * onTurnStart counts ExtraMove cells anywhere on the board and, if below the cap and the chance
 * roll passes, places more through ConvertCellsToExtraMoves, which keeps them off the outer
 * columns and the last two rows and never puts two in one row or column. GetExtraMoveCombo picks
 * the first row, column, colour-row or Hammer combo covering an ExtraMove cell and turns those
 * cells back to Normal. Cap, rate and chance come from arenaConfig.extraData when present, else
 * the constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Utils;
using Match3Engine.Data;

namespace Match3Engine.Models
{
	public class ExtraMovesBoard : BoardModel
	{
		private const int MAX_BOARD_SPECIAL_TILES = 2;
		private const int REPLENISH_RATE = 2;
		private const float REPLENISH_CHANCE = 1.0f;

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
		public ExtraMovesBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary<string, object> extraData) : 
			base (slotColors, slotValues, config, extraData)
		{}

		public ExtraMovesBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config, Dictionary<string, object> extraData) : 
			base (slots, cells, config, extraData)
		{}

		// ########## Override ##########
		public override BoardEventModel onTurnStart(GameLogic logic)
		{
			BoardEventModel boardEvent = new BoardEventModel();

			// find how many special tiles needed
			int count = 0;
			// ExtraMove cells in the outer columns or the last two rows still count toward the cap
			// here.
			for (int i = 0; i < Rows; i++) {
				for (int j = 0; j < Columns; j++)
					if (GetCell(j, i).cellType == CellType.ExtraMove)
						count++;
			}
			
			int specialTilesToAdd = MaxBoardSpecialTiles - count;
			// Defaults roll 100 out of 100; the event is returned even when nothing is converted,
			// with convertedCells left unset.
			if (specialTilesToAdd > 0 && logic.Random.Chance ((int)Math.Round (ReplenishChance * 100)))
			{
				boardEvent.convertedCells = ConvertCellsToExtraMoves(Math.Min (ReplenishRate, specialTilesToAdd), logic.Random);
			}

			return boardEvent;
		}

		public override ComboModel GetExtraMoveCombo(GameLogic logic, List<ComboModel> combosToDestroy)
		{
			List<ConvertCellModel> convertedCells = new List<ConvertCellModel> ();

			ComboModel result = null;
			foreach (ComboModel combo in combosToDestroy)
			{
				// result is checked per combo, so once one combo claims the bonus later combos are
				// not examined and their ExtraMove cells stay; a qualifying combo without an
				// ExtraMove cell leaves result null and the search goes on.
				if (result == null && (combo.type == ComboType.ComboColorRow || combo.type == ComboType.ComboColumn || combo.type == ComboType.ComboRow || (combo.type == ComboType.Ability && combo.boardAbilityType == BoardAbilityType.Hammer)))
				{
					// Every ExtraMove cell in the chosen combo is cleared, though only one combo
					// is returned.
					foreach (Point point in combo.positions) {
						if (GetCell (point).cellType == CellType.ExtraMove) {							
							result = combo;
							SetCell (point, new CellModel (GetCell (point)) { cellType = CellType.Normal });
							convertedCells.Add (new ConvertCellModel (GetCell (point), point));
						}
					}
				}
			}
			if (convertedCells.Count > 0)
				logic.ConvertCells (new CellsConversionModel (convertedCells));
			return result;
		}

		private CellsConversionModel ConvertCellsToExtraMoves(int count, RandomWrapper random)
		{				
			// get positions
			List<Point> positions = new List<Point>();
			// Allowed to be any normal tile but first and last column or last two rows
			for (int i = 0; i < (Rows - 2); i++) {
				for (int j = 1; j < (Columns - 1); j++)
					if (GetCell(j, i).cellType == CellType.Normal)
						positions.Add(new Point(j, i));
			}

			// Remove unavailable position
			for (int i = 0; i < Rows - 2; i++) {
				// RemoveAll runs at once inside the loop, so j and i still hold the existing
				// cell's coordinates.
				for (int j = 1; j < Columns - 1; j++)
					if (GetCell(j, i).cellType == CellType.ExtraMove)
						positions.RemoveAll (pos => pos.x == j || pos.y == i);
			}

			List<ConvertCellModel> convertedCells = new List<ConvertCellModel>();
			// If candidates run out, fewer than count cells are converted.
			for (int i = 0; i < count; i++)
				if (positions.Count > 0)
			{
				// Removing the chosen row and column keeps picks apart: on an 8x8 board of Normal
				// cells the area is rows 0–5 by columns 1–6, 36 points, and a pick at (3,2)
				// removes 11, leaving 25.
				Point convertPosition = positions.Sample (random);
				// Remove taken col or row
				positions.RemoveAll (pos => pos.x == convertPosition.x || pos.y == convertPosition.y);

				SetCell (convertPosition, new CellModel (GetCell (convertPosition)) { cellType = CellType.ExtraMove });
				convertedCells.Add (new ConvertCellModel (GetCell (convertPosition), convertPosition));
			}

			return new CellsConversionModel(convertedCells);
		}


		// Clone this instance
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

			return new ExtraMovesBoard(slotsClone, cellsClone, arenaConfig, extraDataClone);
		}


	}
}
