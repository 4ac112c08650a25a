/*
 * Finds match-3 moves and evaluates what a swap or a chain of destroyed slots would produce on a
 * BoardModel. Swap checks go through GetValidOutcomes, which filters bounds, immovable slots,
 * special-on-special swaps and same-color pairs before GetMoveCombosOutcome briefly swaps the two
 * slots, collects combos and swaps them back. Combo discovery is a recursive line search in
 * GetSingleSlotsCombos that shares a bool grid across calls, so positions already claimed by one
 * combo are not reused by the next. GetAreaOfEffectDestructionSlots repeats passes over a growing
 * destruction list until no special, board special or special cell is left to trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Models;
using Match3Engine.Data;
using Match3Engine;
using Match3Engine.Utils;

namespace Match3Engine
{
	public class BoardAnalyzer
	{
		/// <summary>
		/// Uses the cached PossibleMoves on the board, so the answer is only as current as that
		/// cache.
		/// </summary>
		public static bool IsValidMoveAvailable (BoardModel board)
		{
			var possibleMoves = GetPossibleMoves (board);
			return possibleMoves.Count > 0;
		}

		/// <summary>
		/// With useCache false, each cell is paired with its right and its lower neighbour, so
		/// every adjacent pair is tested once, in one direction. Neighbours past the last column or
		/// row fail the bounds check in GetValidOutcomes and add nothing.
		/// </summary>
		public static List<PossibleMoveModel> GetPossibleMoves (BoardModel board, bool useCache = true)
		{
			if (useCache)
				return board.PossibleMoves;
			List<PossibleMoveModel> possibleMoves = new List<PossibleMoveModel>();
			for (int column = 0; column < board.Columns; column++) {
				for (int row = 0; row < board.Rows; row++) {
					List<ComboModel> outcomes = GetValidOutcomes (board, new Point (column, row), new Point (column + 1, row));
					if (outcomes.Count > 0) {
						possibleMoves.Add (new PossibleMoveModel (new Point (column, row), new Point (column + 1, row), outcomes));
						// A SpecialSwap outcome uses position2 as its origin, so the reverse
						// direction is evaluated too and stored as its own move. Ordinary swaps
						// are recorded only as (column,row) to its neighbour.
						if (outcomes [0].type == ComboType.SpecialSwap) {
							// special swaps are bi-directional
							List<ComboModel> fromBOutcomes = GetValidOutcomes (board,new Point(column+1, row),new Point(column, row));
							possibleMoves.Add (new PossibleMoveModel (new Point (column + 1, row), new Point (column, row), fromBOutcomes));
						}
					}

					outcomes = GetValidOutcomes (board, new Point (column, row), new Point (column, row + 1));
					if (outcomes.Count > 0) {
						possibleMoves.Add (new PossibleMoveModel (new Point (column, row), new Point (column, row + 1), outcomes));
						if (outcomes [0].type == ComboType.SpecialSwap) {
							// special swaps are bi-directional
							List<ComboModel> fromBOutcomes = GetValidOutcomes (board,new Point(column, row + 1),new Point(column, row));
							possibleMoves.Add (new PossibleMoveModel (new Point (column, row + 1), new Point (column, row), fromBOutcomes));
						}
					}
				}
			}
			return possibleMoves;
		}

		public static List<PossibleMoveModel> GetPossibleSpecialMoves (BoardModel board)
		{
			// Filters the cached moves to those with at least one high-rank outcome.
			return GetPossibleMoves (board).Where (move => move.outcomes.Exists ((outcome)  => outcome.isHighRank)).ToList ();
		}

		public static bool IsPartOfPossibleMove (BoardModel board, Point position)
		{
			// Builds up to four orthogonal neighbours. The upper checks compare against Rows and
			// Columns rather than Rows-1 and Columns-1, so an out-of-range neighbour can be
			// listed; GetValidOutcomes returns an empty list for it.
			List<Point> testedPositions = new List<Point> ();

			if (position.y > 0)
				testedPositions.Add (new Point (position.x, position.y - 1));
			if (position.y < board.Rows)
				testedPositions.Add (new Point (position.x, position.y + 1));
			if (position.x > 0)
				testedPositions.Add (new Point (position.x - 1, position.y));
			if (position.x < board.Columns)
				testedPositions.Add (new Point (position.x + 1, position.y));

			// Stops at the first neighbour whose swap yields any outcome.
			foreach (Point testedPosition in testedPositions) {
				List<ComboModel> outcomes = GetValidOutcomes (board, position, testedPosition);
				if (outcomes.Count > 0) {
					return true;
				}
			}
			return false;
		}

		public static bool IsPartOfPossibleSpecialMove (BoardModel board, Point position)
		{
			List<Point> testedPositions = new List<Point> ();

			if (position.y > 0)
				testedPositions.Add (new Point (position.x, position.y - 1));
			if (position.y < board.Rows)
				testedPositions.Add (new Point (position.x, position.y + 1));
			if (position.x > 0)
				testedPositions.Add (new Point (position.x - 1, position.y));
			if (position.x < board.Columns)
				testedPositions.Add (new Point (position.x + 1, position.y));


			foreach (Point testedPosition in testedPositions) {
				List<ComboModel> outcomes = GetValidOutcomes (board, position, testedPosition);
				// Only the first two outcomes are inspected; a special-rank combo in a later
				// position is not counted.
				if (outcomes.Count > 0 && (outcomes[0].isSpecialRank || (outcomes.Count > 1 && outcomes[1].isSpecialRank))) {
					return true;
				}
			}
			return false;
		}

		public static bool IsPartOfPossibleHighRankMove (BoardModel board, Point position)
		{
			List<Point> testedPositions = new List<Point> ();

			if (position.y > 0)
				testedPositions.Add (new Point (position.x, position.y - 1));
			if (position.y < board.Rows)
				testedPositions.Add (new Point (position.x, position.y + 1));
			if (position.x > 0)
				testedPositions.Add (new Point (position.x - 1, position.y));
			if (position.x < board.Columns)
				testedPositions.Add (new Point (position.x + 1, position.y));

			foreach (Point testedPosition in testedPositions) {
				List<ComboModel> outcomes = GetValidOutcomes (board, position, testedPosition);
				// Same neighbour scan as above, but requires isHighRank in one of the first two
				// outcomes.
				if (outcomes.Count > 0 && (outcomes[0].isHighRank || (outcomes.Count > 1 && outcomes[1].isHighRank))) {
					return true;
				}
			}
			return false;
		}

		public static bool IsValidMove (BoardModel board,Point position1, Point position2)
		{
			List<ComboModel> outcomes = GetValidOutcomes (board, position1, position2);
			return outcomes.Count > 0;
		}

		/// <summary>
		/// The checks run in a fixed order. An out-of-bounds or immovable slot gives no outcome.
		/// Two specials that both explode on hit give a single SpecialSwap combo with position2 as
		/// origin, before colors are considered. Two slots with the same colors give nothing, since
		/// swapping them cannot change any line. Only then is the board actually test-swapped.
		/// </summary>
		public static List<ComboModel> GetValidOutcomes (BoardModel board,Point position1, Point position2)
		{
			List<ComboModel> outcomes = new List<ComboModel> ();
			if (!board.isPointInBound (position1) || !board.isPointInBound (position2)) {
				return outcomes;
			}
			if (board [position1].IsImmovable ||
				board [position2].IsImmovable) {
				return outcomes;
			}
			if (board [position1].IsSpecial && board [position1].IsExplodeOnHit &&
				board [position2].IsSpecial && board [position2].IsExplodeOnHit) {
				outcomes.Add (new ComboModel (ComboType.SpecialSwap, new List<Point> () { position1, position2 }, position2));
				return outcomes;
			}
			if (board [position1].IsSameSlotColors (board [position2])) {
				return outcomes;
			}
			return GetMoveCombosOutcome (board, position1, position2);
		}

		/// <summary>
		/// Returns the combined special made by swapping two explode-on-hit specials, or null when
		/// either does not explode on hit or the pair has no combination.
		/// </summary>
		public static SlotValueType? GetSpecialOutcome (BoardModel board, Point position1, Point position2){
			var items = new List<SlotModel> ();

			// The two slots are ordered by ascending value, so each pair is checked in only one
			// order. The branches below assume the lower enum value comes first, for example
			// Column in values[0] and Bomb in values[1].
			if (board [position1].value > board [position2].value) {
				items.Add (board [position2]);
				items.Add (board [position1]);
			} else {
				items.Add (board [position1]);
				items.Add (board [position2]);
			}

			var values = items.Select (slot => {
				return slot.value;
			}).ToList ();

			if(!(board [position1].IsExplodeOnHit  && board [position2].IsExplodeOnHit)){
				return null;
			} else if ((values [0] == SlotValueType.Column || values [0] == SlotValueType.Row) &&
				(values [1] == SlotValueType.Column || values [1] == SlotValueType.Row)) {
				// Cross
				return SlotValueType.Cross;
			} else if ( values[0] == SlotValueType.Column &&
				values [1] == SlotValueType.Bomb) {
				// BombColumn
				return SlotValueType.BombColumn;
			} else if ( values[0] == SlotValueType.Row &&
				values [1] == SlotValueType.Bomb) {
				// BombRow
				return SlotValueType.BombRow;
			} else if (values[0] == SlotValueType.Bomb &&
				values [1] == SlotValueType.Bomb) {
				// BombBomb
				return SlotValueType.Star;
			} else if ( values[0] == SlotValueType.Fireworks &&
				values [1] == SlotValueType.Fireworks) {
				// 4th of July
				return SlotValueType.FourthOfJuly;
			} else if (values[0] == SlotValueType.Bomb &&
				values [1] == SlotValueType.Fireworks) {
				// FireworksBomb
				return SlotValueType.FireworksBomb;
			} else if (values[0] == SlotValueType.Column &&
				values [1] == SlotValueType.Fireworks) {
				// FireworksColumn
				return SlotValueType.FireworksColumn;
			} else if (values[0] == SlotValueType.Row &&
				values [1] == SlotValueType.Fireworks) {
				// FireworksRow
				return SlotValueType.FireworksRow;
			} else {
				return null;
			}
		}

		private class CheckModel
		{
			public Point position;
			public CheckAxis axis;

			public CheckModel (Point position, CheckAxis axis)
			{
				this.position = position;
				this.axis = axis;
			}
		}

		/// <summary>
		/// Gets the area of effect when destroying the symbols in positionsToDestroy
		/// </summary>
		/// <returns>The area of effect that is destroyed when destroying the symbols in positionsToDestroy </returns>
		/// <param name="board">Board.</param>
		/// <param name="positionsToDestroy">Positions to destroy.</param>
		public static List<ComboModel> GetAreaOfEffectDestructionSlots (BoardModel board, List<Point> positionsToDestroy, int currentPlayerIndex, GameLogic logic, List<SlotValueType> specialsDestroyed)
		{
			// positionsToDestroy is the caller's list and grows as chains spread;
			// specialsDestroyed is also appended to. Each loop pass fires everything newly found
			// in the list and then rescans it for the next wave.
			RandomWrapper random = logic.Random;
			List<ComboModel> combos = new List<ComboModel> ();
			// Three kinds of trigger are tracked separately: explode-on-hit specials, board
			// specials that explode on hit, and any non-normal cell under a destroyed position.
			List<Point> nextSymbolsToDestroyStandard = positionsToDestroy.Where ((position) => board [position].IsSpecial && board [position].IsExplodeOnHit).ToList ();
			List<Point> nextSymbolsToDestroyBoardSpecials = positionsToDestroy.Where ((position) => board [position].value == SlotValueType.BoardSpecial && board [position].IsExplodeOnHit).ToList ();
			List<Point> nextSymbolsToDestroyCells = positionsToDestroy.Where ((position) => board.GetCell (position).cellType != CellType.Normal).ToList ();
			List<Point> specialCellsTested = new List<Point> ();

			// Continues while any of the three rescanned lists found something. A pass that adds
			// no new triggers ends the loop.
			while (nextSymbolsToDestroyStandard.Count > 0 || nextSymbolsToDestroyBoardSpecials.Count > 0 || nextSymbolsToDestroyCells.Count > 0) {
				foreach (Point point in nextSymbolsToDestroyStandard) {
					List<Point> destroyedPoints = null;
					List<Point> points = null;
					SlotModel slot = board [point];
					if (slot.IsSpecial) {
						specialsDestroyed.Add (board [point].value);
					}
					// A value not listed here leaves destroyedPoints null, and the point is
					// skipped without a combo.
					switch (board [point].value) {
					case SlotValueType.Column:
						destroyedPoints = board.GetColumn (point, true, true);
						break;
					case SlotValueType.Row:
						destroyedPoints = board.GetRow (point, true, true);
						break;
					case SlotValueType.Bomb:
						destroyedPoints = board.GetBomb (point, true, true);
						break;
					case SlotValueType.Fireworks:
						// The fireworks call receives positionsToDestroy so it can see what is
						// already being destroyed.
						destroyedPoints = board.GetFireworks (12, point, positionsToDestroy, random);
						points = destroyedPoints;
						break;
					case SlotValueType.Cross:
						destroyedPoints = board.GetRow (point, true, true);
						destroyedPoints.AddRange (board.GetColumn (point, true, true));
						break;
					case SlotValueType.BombColumn:
						destroyedPoints = board.GetBomb (point, true, true);
						destroyedPoints.AddRange (board.GetColumn (point, true, true));
						break;
					case SlotValueType.BombRow:
						destroyedPoints = board.GetBomb (point, true, true);
						destroyedPoints.AddRange (board.GetRow (point, true, true));
						break;
					case SlotValueType.Star:
						destroyedPoints = board.GetStar (point, true, true);
						break;
					case SlotValueType.FourthOfJuly:
						destroyedPoints = board.GetFireworks (24, point, positionsToDestroy, random);
						points = destroyedPoints;
						break;
					case SlotValueType.FireworksBomb:
						destroyedPoints = board.GetBomb (point, true, true);
						// For fireworks combinations the bomb, row or column area is cleared
						// first, and the fireworks then get that area plus the existing
						// destruction list. Their picks are appended to the area and also kept in
						// points for fireworksPositions.
						List<Point> testSlots = new List<Point>(destroyedPoints);
						testSlots.AddRange (positionsToDestroy);
						points = board.GetFireworks (12, point, testSlots, random);
						destroyedPoints.AddRange (points);
						break;
					case SlotValueType.FireworksRow:
						destroyedPoints = board.GetRow (point, true, true);
						testSlots = new List<Point>(destroyedPoints);
						testSlots.AddRange(positionsToDestroy);
						points = board.GetFireworks (12, point, testSlots, random);
						destroyedPoints.AddRange (points);
						break;
					case SlotValueType.FireworksColumn:
						destroyedPoints = board.GetColumn (point, true, true);
						testSlots = new List<Point>(destroyedPoints);
						testSlots.AddRange (positionsToDestroy);
						points = board.GetFireworks (12, point, testSlots, random);
						destroyedPoints.AddRange (points);
						break;
					}
					if (destroyedPoints == null) {
						continue;
					}
					ComboModel destroysForHit = new ComboModel (ComboType.Special, destroyedPoints, point);
					destroysForHit.fireworksPositions = points;
					combos.Add (destroysForHit);
					// Score counts only destroyed positions not yet in positionsToDestroy, and is
					// taken before they are added. Example: a column hit of 8 positions where 3
					// are already listed scores 5. Duplicates are still appended to the list.
					destroysForHit.Score = destroyedPoints.Count (destroyedPosition => !positionsToDestroy.Contains (destroyedPosition));
					positionsToDestroy.AddRange (destroysForHit.positions);
					// When relatedPlayerIndex is not 255, isStolen records whether the slot's
					// player index differs from currentPlayerIndex.
					if (board [point].relatedPlayerIndex != 255) {
						destroysForHit.isStolen = board [point].relatedPlayerIndex != currentPlayerIndex;
					}
					// The slot's value is reset to Normal after firing. The next pass rescans the
					// whole destruction list by slot value, so this reset is what separates fired
					// specials from new ones.
					board [point] = board [point].ToSpecial (SlotValueType.Normal);
				}
				foreach (Point point in nextSymbolsToDestroyBoardSpecials) {
					// A null area means this board special produced no combo, but the slot is
					// still reset below.
					List<Point> destroyForCellHit = board.GetAreaOfBoardSpecialEffect (logic, point,positionsToDestroy);
					if (destroyForCellHit != null) {
						ComboModel destroysForHit = new ComboModel (ComboType.Manual, destroyForCellHit, point);
						combos.Add (destroysForHit);
						destroysForHit.Score = destroyForCellHit.Count ((destroyedPosition) => !positionsToDestroy.Contains (destroyedPosition));
						destroysForHit.explodeImidiate = board.IsBoardSpecialExplodeImidiate;
						positionsToDestroy.AddRange (destroysForHit.positions);
						if (board [point].relatedPlayerIndex != 255) {
							destroysForHit.isStolen = board [point].relatedPlayerIndex != currentPlayerIndex;
						}
					}
					// The reset keeps color2 from the original slot, which ToSpecial alone is not
					// relied on to carry.
					SlotModel normalSlot = new SlotModel(board [point].ToSpecial (SlotValueType.Normal));
					normalSlot.color2 = board [point].color2;
					board [point] = normalSlot;
				}

				// Special cells are not reset like slots, so specialCellsTested is what stops the
				// same cell from firing again in later passes.
				foreach (Point point in nextSymbolsToDestroyCells) {
					List<Point> destroyForCellHit = board.GetAreaOfBoardSpecialCellEffect (logic, point,positionsToDestroy);
					if (destroyForCellHit != null) {
						ComboModel destroysForHit = new ComboModel (ComboType.Manual, destroyForCellHit, point);
						combos.Add (destroysForHit);
						destroysForHit.Score = destroyForCellHit.Count ((destroyedPosition) => !positionsToDestroy.Contains (destroyedPosition));
						destroysForHit.explodeImidiate = board.IsBoardSpecialExplodeImidiate;
						positionsToDestroy.AddRange (destroysForHit.positions);
					}
				}

				nextSymbolsToDestroyStandard = positionsToDestroy.Where ((position) => board [position].IsSpecial && board [position].IsExplodeOnHit).ToList ();
				nextSymbolsToDestroyBoardSpecials = positionsToDestroy.Where ((position) => board [position].value == SlotValueType.BoardSpecial && board [position].IsExplodeOnHit).ToList ();
				specialCellsTested.AddRange (nextSymbolsToDestroyCells);
				// A cell joins the next wave only if it is non-normal, now in the destruction
				// list, and not already tested.
				nextSymbolsToDestroyCells = positionsToDestroy.Where ((position) => board.GetCell (position).cellType != CellType.Normal && !specialCellsTested.Contains(position)).ToList ();
			}

			return combos;
		}

		/// <summary>
		/// The board is mutated by the first Swap and restored by the second, so nothing may read
		/// the board between them. One checkList is shared by both positions, so slots claimed by
		/// the combo at position1 are not counted again for position2.
		/// </summary>
		public static List<ComboModel> GetMoveCombosOutcome (BoardModel board, Point position1, Point position2)
		{
			List<ComboModel> outcomes = new List<ComboModel> ();
			bool[,] checkList = new bool[board.Columns, board.Rows];
			board.Swap (position1, position2);
			List<ComboModel> listA = GetSlotCombos (board, position1, checkList);
			List<ComboModel> listB = GetSlotCombos (board, position2, checkList);
			board.Swap (position1, position2);
			outcomes.AddRange (listA);
			outcomes.AddRange (listB);
			return outcomes;
		}

		/// <summary>
		/// Produces up to two Normal combos for a position: one for its main color and one for
		/// color2 when present.
		/// </summary>
		private static List<ComboModel> GetSlotCombos (BoardModel board, Point position, bool[,] checkList)
		{
			List<ComboModel> outcomes = new List<ComboModel> (); 
			List<Point> movesA = new List<Point>();
			List<Point> horizontalMovesA = GetSingleSlotsCombos (board, position, board [position].color, CheckAxis.Row, checkList);
			List<Point> verticalMovesA = GetSingleSlotsCombos (board, position, board [position].color, CheckAxis.Column, checkList);
			movesA.AddRange (horizontalMovesA);
			movesA.AddRange (verticalMovesA);
			if (movesA.Count > 0) {
				
				// The tested position is put first and used as the combo origin. A horizontal and
				// a vertical run through it merge into one combo, such as an L or T shape.
				movesA.Insert (0, position);
				outcomes.Add(new ComboModel (ComboType.Normal, movesA, movesA [0]));
			}

			/* Check if slot have another color2 and check for outcomes */
			List<Point> movesB = new List<Point>();
			// color2 is used only when it is neither None nor raw value 0.
			if (board [position].color2 != SlotColor.None && (byte)board [position].color2 != 0) {
				List<Point> horizontalMovesB = GetSingleSlotsCombos (board, position, board [position].color2, CheckAxis.Row, checkList);
				List<Point> verticalMovesB = GetSingleSlotsCombos (board, position, board [position].color2, CheckAxis.Column, checkList);
				movesB.AddRange (horizontalMovesB);
				movesB.AddRange (verticalMovesB);
				// The color2 combo is dropped if its first slot is already in the main-color
				// combo. The position is inserted as origin only when there is no main-color
				// combo, so it is not listed in both.
				if (movesB.Count > 0 && !movesA.Contains(movesB[0])) {
					if (movesA.Count == 0)
						movesB.Insert (0, position);
					outcomes.Add (new ComboModel (ComboType.Normal, movesB, movesB [0]));
				}
			}
			return outcomes;
		}

		/// <summary>
		/// Gets the single slots that matches with a given slot's color in an specific axis (row or column).
		/// </summary>
		/// <returns>The single slots combos.</returns>
		/// <param name="board">Board.</param>
		/// <param name="position">Position.</param>
		/// <param name="axis">Axis.</param>
		/// <param name="checkList">Checked positions.</param>
		private static List<Point> GetSingleSlotsCombos (BoardModel board, Point position, SlotColor color, CheckAxis axis, bool[,] checkList)
		{
			// Walks both directions along the axis, collecting consecutive slots that match color
			// and are not yet in checkList.
			List<Point> slots = new List<Point>();
			SlotModel slot =  board [position];
			int[] directions = { 1, -1 };
			bool horizontalAxis = axis == CheckAxis.Row;
			foreach (int direction in directions) {
				Point left = position;
				if (horizontalAxis)
					left.x += direction;
				else
					left.y += direction;
				while (board.Exists (left) && !checkList [left.x, left.y] && board [left].MatchesWithColor (color)) {
					slots.Add (left);
					if (horizontalAxis)
						left.x += direction;
					else
						left.y += direction;
				}
			}

			// Fewer than two matches means no three-in-a-line through this position, so the list
			// is cleared. Otherwise the position is marked in checkList, and each found slot is
			// searched on the perpendicular axis to extend the shape. Marking before recursing
			// keeps the branches from walking back through this position.
			if (slots.Count > 1) {
				checkList [position.x, position.y] = true;
				// Iterates over a snapshot because the recursive results are appended to slots
				// during the loop.
				foreach (Point slotAdded in slots.ToArray()) {
					CheckAxis childAxis = horizontalAxis ? CheckAxis.Column : CheckAxis.Row;
					slots.AddRange (GetSingleSlotsCombos (board, slotAdded, color, childAxis, checkList));
				}
			} else {
				slots.Clear ();
			}
			return slots;
		}

		/// <summary>
		/// Determines wether a give slot is part of a available combo in its color or serie
		/// </summary>
		/// <returns><c>true</c> if this instance is part of combo the specified board position; otherwise, <c>false</c>.</returns>
		/// <param name="board">Board.</param>
		/// <param name="position">Position.</param>
		public static bool IsPartOfCombo (BoardModel board, Point position)
		{
			// Slots that cannot take part in matches are never part of a combo, whatever their
			// neighbours.
			if (!board [position].CanParticipateInMatches ()) {
				return false;
			}
			return IsPartOfComboInAxis (board, position, CheckAxis.Column) ||
			IsPartOfComboInAxis (board, position, CheckAxis.Row);
		}

		public static bool IsPartOfComboInAxis (BoardModel board, Point position, CheckAxis axis)
		{
			// Each color is counted on its own, so a line of mixed main and color2 matches does
			// not add up across colors.
			List<SlotColor> colors = new List<SlotColor> ()
				{ board [position].color };
			if (board [position].color2 != SlotColor.None && (byte)board [position].color2 != 0)
				colors.Add (board [position].color2);
			
			foreach (SlotColor color in colors) {
				// The count starts at 1 for the slot itself and carries across both directions.
				// Example: one match above and one below reaches 3 and returns true.
				int amountOfMatchedSlots = 1;
				List<Point> directions;

				if (axis == CheckAxis.Column) {
					directions = new List<Point> () { new Point (0, 1), new Point (0, -1) };
				} else {
					directions = new List<Point> () { new Point (1, 0), new Point (-1, 0) };
				}

				foreach (Point direction in directions) {
					Point testPosition = position + direction;
					while (board.Exists (testPosition) && board [testPosition].MatchesWithColor (color)) {
						testPosition += direction;
						amountOfMatchedSlots++;
						if (amountOfMatchedSlots == 3) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets all combos in the given board.
		/// </summary>
		/// <returns>The all combos.</returns>
		/// <param name="logic">Logic.</param>
		/// <param name="testSlots">Test slots is usually used to check which slots were changed before so we don't check the entire board.</param>
		public static List<ComboModel> GetAllCombos (GameLogic logic, List<Point> testSlots = null)
		{
			// GetSlotCombos reads the clone rather than the live board. The live board is still
			// used to read hitPoints for the origin.
			BoardModel board = logic.Board;
			List<ComboModel> combos = new List<ComboModel>();
			BoardModel clone = board.Clone ();
			// Without testSlots, every position is tested in column-major order.
			if (testSlots == null) {
				testSlots = new List<Point> ();
				for (int column = 0; column < board.Columns; column++) {
					for (int row = 0; row < board.Rows; row++) {
						testSlots.Add(new Point(column,row));
					}
				}
			}

			// Every position in a found combo is marked here. A later test slot that is already
			// marked finds its neighbours marked too, so it yields no combo and shapes are not
			// reported twice.
			bool[,] alreadySetOnCombo = new bool[board.Columns, board.Rows];
			foreach (Point point in testSlots) {
				if (!clone [point].CanParticipateInMatches ()) {
					continue;
				}
				List<ComboModel> comboOutcome = GetSlotCombos (clone, point, alreadySetOnCombo);
				foreach (ComboModel combo in comboOutcome) {
					foreach (Point positionOnCombo in combo) {
						alreadySetOnCombo [positionOnCombo.x, positionOnCombo.y] = true;
					}
					combos.Add (combo);
					// Only high-rank combos whose origin slot has at most one hit point get a
					// special slot to create.
					if (combo.isHighRank && !(board[combo.origin].hitPoints > 1)) {
						combo.specialValueCreated = MakeSpecialSlotCreated (logic, combo);
					}
					
				}
			}
			return combos;
		}

		private static SlotModel MakeSpecialSlotCreated(GameLogic logic, ComboModel combo){
			SlotValueType valueSpecial = SlotValueType.Normal;
			// With allSpecialsLightning every special becomes Fireworks. Otherwise the combo type
			// picks the special, and types not listed here leave the value as Normal.
			if (logic.gameRules.allSpecialsLightning) {
				valueSpecial = SlotValueType.Fireworks;
			} else {
				switch (combo.type) {
				case ComboType.FourRow:
					valueSpecial = SlotValueType.Row;
					break;
				case ComboType.FourColumn:
					valueSpecial = SlotValueType.Column;
					break;
				case ComboType.RShape:
					valueSpecial = SlotValueType.Bomb;
					break;
				case ComboType.Five:
					valueSpecial = SlotValueType.Fireworks;
					break;
				}
			}

			// The special keeps the origin slot's data, but takes its color from the combo.
			SlotModel specialSlot = new SlotModel (logic.Board [combo.origin].ToSpecial (valueSpecial)){
				color = combo.GetComboColor (logic)
			};

			// The score comes from colorScoreOverride cast to byte when the color has an entry;
			// otherwise it is 1.
			if (logic.gameRules.colorScoreOverride != null && logic.gameRules.colorScoreOverride.ContainsKey (specialSlot.color)) {
				specialSlot.score = (byte)logic.gameRules.colorScoreOverride [specialSlot.color];
			} else {
				specialSlot.score = 1;
			}

			return specialSlot;
		}

		public static List<ComboModel> GetAllPossibleCombos (GameLogic logic)
		{
			// Works from the cached possible moves and recomputes each move's outcomes, so combos
			// reflect the current board even if the cache is stale.
			List<PossibleMoveModel> possibleMoves = GetPossibleMoves (logic.Board);
			List<ComboModel> combos = new List<ComboModel>();
			foreach (PossibleMoveModel possibleMove in possibleMoves) {
				List<ComboModel> moveCombos = GetValidOutcomes (logic.Board, possibleMove.a, possibleMove.b);
				foreach (ComboModel combo in moveCombos) {
					// Records the swap on each combo by passing b then a to SetPreviousPosition.
					combo.SetPreviousPosition (possibleMove.b, possibleMove.a);
				}
				combos.AddRange (moveCombos);
			}
			return combos;
		}

		public static bool IsPartOfPossibleCombo (GameLogic logic, Point position, bool highRankOnly = false)
		{
			// Builds every possible combo on each call. A position matches when it is among a
			// combo's PreviousPositions, and with highRankOnly only high-rank combos count.
			List<ComboModel> combos = GetAllPossibleCombos (logic);
			return combos.Any ((combo) => {
				return ( !highRankOnly || combo.isHighRank) && combo.PreviousPositions.Contains (position);
			});
		}
	}
}
