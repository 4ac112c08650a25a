/*
 * Destroys the combos formed by the swap recorded for this ability, plus an extra "blaze" combo.
 * For each combo cell that has a neighbour in the same combo, it adds the short line at right
 * angles to that pair. Cells that any combo already covers are then dropped from the blaze.
 * FillSwap accepts only valid moves that create no special outcome, so the combos come from plain
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Responses;
using Match3Engine.Utils;


namespace Match3Engine.SpecialAbilities
{
    [System.Serializable]
    public class BlazingBoard : SpecialAbility
    {
        public BlazingBoard(PlayerControl player) : base(player, 0, 1)
        {

        }

        public override void Use(GameLogic logic)
        {
            base.Use(logic);

            // Reads the first recorded swap, so a swap must already be stored before Use runs.
            List<ComboModel> combos = BoardAnalyzer.GetAllCombos(logic, new List<Point>() { this.Swaps[0][0], this.Swaps[0][1] });

            ComboModel blaze = this.GetBlaze(logic.Board, combos);
            if (blaze != null) combos.Add(blaze);
            logic.DestroyMatches(combos);
        }

        private ComboModel GetBlaze(BoardModel board, List<ComboModel> combos)
        {
            List<Point> points = new List<Point>();

            foreach (ComboModel combo in combos)
            {
                foreach (Point point in combo.positions)
                {
                    List<Point> neighbors = board.GetPlus(point, false, true);
                    foreach (Point neighbor in neighbors)
                    {
						if (combo.positions.Contains(neighbor))
						{
							// Example: point (3,4) with neighbour (3,5) gives difference (0,-1).
							// Because x is 0 the pair is vertical, so the short row through (3,4)
							// is added.
							Point diference = point - neighbor;
							bool vertical = diference.x == 0;
							if (vertical) points.AddRange(board.GetShortRow(point, false, true));
							else points.AddRange(board.GetShortColumn(point, false, true));
						}
                    }
                }
            }

            List<Point> comboPositions = new List<Point>();
            foreach (ComboModel combo in combos)
                comboPositions.AddRange(combo.positions);

            // Merging positions from every combo lets the removal below drop any cell that some
            // combo already destroys.
            comboPositions = comboPositions.Distinct().ToList();
            // A cell reached from several combo cells is kept only once.
            points = points.Distinct().ToList();

            points.RemoveAll(p => comboPositions.Contains(p));

            // An empty blaze returns null, so Use adds nothing. The source combos are copied into
            // the result.
            return points.Count > 0 ? new ComboModel(ComboType.Ability, points, points[0], SpecialAbilityType.BlazingBoard) { blazeOriginCombos = new List<ComboModel>(combos) } : null;
        }

        public override bool FillSwap(GameLogic logic, Point a, Point b)
        {
            // Short-circuit evaluation means the base FillSwap runs only after the swap passes the
            // validity check.
            return BlazingBoard.IsValidSwap(logic, a, b) && base.FillSwap(logic, a, b);
        }

        public static bool IsValidSwap(GameLogic logic, Point a, Point b)
        {
            bool isValidMove = BoardAnalyzer.IsValidMove(logic.Board, a, b);
            bool hasSpecialOutcome = BoardAnalyzer.GetSpecialOutcome(logic.Board, a, b) != null;
            return isValidMove && !hasSpecialOutcome;
        }
    }
}
