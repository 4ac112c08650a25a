/*
 * Places up to a capped number of Funky cells away from the board edges and makes a destroyed one
 * blast a plus shape reaching two cells in each direction. Their positions are kept in extraData
 * as numbered X/Y pairs, with Point.MinValue marking an empty entry, so they survive Clone.
 * onTurnStart raises a flag, and the first onMoveStart after it tops the set back up to the cap;
 * BeforeCombosDestroy clears any tracked position a combo covers and defers falling pieces. The
 * blast and the clearing both stand down in a move where the player used the UFOBeam ability.
 */
using Match3Engine.Data;
using Match3Engine.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match3Engine.Models
{
	public class FunkyTilesBoard : BoardModel
	{
		private const int MAX_BOARD_SPECIAL_TILES = 3;

		protected int MaxBoardSpecialTiles
		{ get
			{
				int v = MAX_BOARD_SPECIAL_TILES;
				if (arenaConfig.extraData != null && arenaConfig.extraData.ContainsKey("maxBoardSpecialTiles"))
					v = Convert.ToInt32(arenaConfig.extraData["maxBoardSpecialTiles"]);
				return v;
			} }

		// ------- Constructors -------
		public FunkyTilesBoard(SlotColor[,] slotColors, SlotValueType[,] slotValues, ArenaItemConfig config, Dictionary<string, object> extraData) : base(slotColors, slotValues, config, extraData) {
			IsBoardSpecialExplodeImidiate = false;
		}

		public FunkyTilesBoard(SlotModel[,] slots, CellModel[,] cells, ArenaItemConfig config, Dictionary<string, object> extraData) : base(slots, cells, config, extraData) {
			IsBoardSpecialExplodeImidiate = false;
		}

		// ------- Variables -------
		public bool ChangeViewOnExplode { get; private set; }

		private bool ConvertTargetOnMoveStart
		{
			get { return extraData.ContainsKey("convertTargetOnMoveStart") && Convert.ToBoolean(extraData["convertTargetOnMoveStart"]); }
			set { extraData["convertTargetOnMoveStart"] = value; }
		}

		private List<Point> Positions
		{
			get
			{
				List<Point> positions = new List<Point>();
				// The getter always returns MaxBoardSpecialTiles entries, with Point.MinValue for
				// any index whose X or Y key is missing.
				for (int i = 0; i < MaxBoardSpecialTiles; i++)
					positions.Add(extraData.ContainsKey(string.Format ("position{0}X", i)) && extraData.ContainsKey(string.Format("position{0}Y", i)) ? 
						new Point(Convert.ToInt32(extraData[string.Format("position{0}X", i)]), Convert.ToInt32(extraData[string.Format("position{0}Y", i)])) :
						Point.MinValue);
				return positions;
			}
			set
			{
				// Only indexes present in the value are written; keys at higher indexes keep
				// whatever they held.
				for (int i = 0; i < MaxBoardSpecialTiles && i < value.Count; i++)
				{
					extraData[string.Format("position{0}X", i)] = value[i].x;
					extraData[string.Format("position{0}Y", i)] = value[i].y;
				}
			}
		}

		// ------- Override -------
		public override BoardEventModel onTurnStart(GameLogic logic)
		{
			ConvertTargetOnMoveStart = true;
			return null;
		}

		public override BoardEventModel onMoveStart(GameLogic logic)
		{
			if (ConvertTargetOnMoveStart)
			{
				ConvertTargetOnMoveStart = false;
				ChangeViewOnExplode = false;
				BoardEventModel boardEvent = new BoardEventModel();

				List<Point> positions = new List<Point>();
				// Empty entries are dropped, so the list written back is packed: with a cap of 3,
				// entries [A, MinValue, C] plus one new point D are stored as [A, C, D].
				foreach (Point point in Positions)
					if (point != Point.MinValue)
						positions.Add(point);

				// The count asked for is the cap minus occupied entries; the predicate flags the
				// outer ring of the board and cells already Funky.
				List<Point> resultPoints = new List<Point>(GetSlotPrioritize(logic.Random, MaxBoardSpecialTiles - positions.Count, (x, y) => false, (x, y) => x == 0 || x == Columns - 1 || y == 0 || y == Rows - 1 || GetCell (x, y).cellType == CellType.Funky));
				// When no point comes back, nothing is stored and the flag stays consumed, so no
				// top-up happens until the next turn.
				if (resultPoints.Count > 0)
				{
					positions.AddRange(resultPoints);
					Positions = positions;
					boardEvent.convertedCells = ConvertCell(resultPoints, CellType.Funky);
					return boardEvent;
				}
			}
			return null;
		}

		public override BoardEventModel onMoveEnd (GameLogic logic)
		{
			return null;
		}

		private CellsConversionModel ConvertCell(List<Point> positions, CellType cellType)
		{
			List<ConvertCellModel> convertedCells = new List<ConvertCellModel>();
			foreach (Point point in positions)
			{
				SetCell(point, new CellModel(GetCell(point)) { cellType = cellType });
				convertedCells.Add(new ConvertCellModel(GetCell(point), point));
			}
			return new CellsConversionModel(convertedCells, null);
		}

		public override List<Point> GetAreaOfBoardSpecialCellEffect(GameLogic logic, Point position, List<Point> positionsToDestroy)
		{
			// Null unless the position is a tracked entry whose cell is still Funky, and also null
			// in a move where the UFOBeam ability was used.
			if (!(Positions.Contains(position) && GetCell(position).cellType == CellType.Funky) || (logic.CurrentPlayer.IsAbilityUsedThisMove && logic.CurrentPlayer.ability.Type == SpecialAbilityType.UFOBeam))
				return null;
			// At (4,4) the offsets give (3,4), (5,4), (4,3), (4,5), (2,4), (6,4), (4,2) and (4,6).
			return GetPlus2(position);
		}

		public override List<ComboModel> BeforeCombosDestroy(GameLogic logic, List<ComboModel> combosToDestroy, out bool deferFallPieces)
		{
			deferFallPieces = false;
			if (logic.CurrentPlayer.IsAbilityUsedThisMove && logic.CurrentPlayer.ability.Type == SpecialAbilityType.UFOBeam)
				return combosToDestroy;

			// Check if special position is in combo
			List<Point> destroyedFunkySlot = new List<Point>();
			foreach (Point point in Positions)
				foreach (ComboModel combo in combosToDestroy)
					if (combo.positions.Contains(point))
						destroyedFunkySlot.Add(point);

			if (destroyedFunkySlot.Count > 0)
			{
				deferFallPieces = true;
				// Cleared entries become Point.MinValue in place, so the other entries keep their
				// indexes until the next top-up repacks them.
				List<Point> newPositions = new List<Point>();
				foreach (Point point in Positions)
					if (destroyedFunkySlot.Contains(point))
						newPositions.Add(Point.MinValue);
					else
						newPositions.Add(point);

				ChangeViewOnExplode = true;
				logic.ConvertCells(ConvertCell(destroyedFunkySlot, CellType.Normal));
				Positions = newPositions;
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

			return new FunkyTilesBoard(slotsClone, cellsClone, arenaConfig, extraDataClone);
		}

		// ------- Util -------
		private static Point[] plus2Directions = new Point[] { 
			new Point(-1, 0),
			new Point(1, 0),
			new Point(0, -1),
			new Point(0, 1),

			new Point(-2, 0),
			new Point(2, 0),
			new Point(0, -2),
			new Point(0, 2) };

		private List<Point> GetPlus2(Point position, bool isInclude = true, bool destructibleOnly = true)
		{
			return GetAreaOfEffectForShape(position, plus2Directions, isInclude, destructibleOnly);
		}
	}
}
