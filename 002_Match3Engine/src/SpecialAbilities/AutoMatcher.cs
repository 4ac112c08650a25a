/*
 * Applies up to a configured number of random swaps to the board, one after another. It then
 * collects every resulting combo and hands the whole batch to the game logic to play back. Each
 * round asks for the possible moves on the current board, so earlier swaps shape later choices. A
 * list of touched positions stops a later move from reusing a slot, or a combo cell, that an
 * earlier move already claimed.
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
	public class AutoMatcher : SpecialAbility
	{
		/// <summary>
		/// Upper bound on swaps per use. It comes from the "maxNumberOfMatches" param and is 7 when
		/// that param or the whole param list is absent.
		/// </summary>
		private int maxNumberOfMatches;

		public AutoMatcher (PlayerControl player) : base (player)
		{
			if(Config.additionalParams != null)
			{
				SpecialAbilityModelParam piecesAmountParam = Config.additionalParams.FirstOrDefault(param => param.key == "maxNumberOfMatches");
				maxNumberOfMatches = piecesAmountParam != null ? Convert.ToInt32(piecesAmountParam.value) : 7;

			}
			else
			{
			    maxNumberOfMatches = 7;
            }
		}

		public override void Use (GameLogic logic)
		{
			base.Use (logic);

			List<Point> alreadyTouchedPositions = new List<Point>();
			AutoMatchResponse response = new AutoMatchResponse();

			for (int i = 0; i < maxNumberOfMatches; i++)
			{
				PossibleMoveModel validMove = null;

				bool validMoveFound = false;

				// Recomputed every round because the previous swap has already changed the board.
				List<PossibleMoveModel> possibleMoves = BoardAnalyzer.GetPossibleMoves(logic.Board, true);

				while (possibleMoves.Count > 0)
				{
					// Rejected candidates are removed from the list, so this loop ends either on
					// an accepted move or when no candidates remain.
					validMove = possibleMoves.Sample(logic.Random);

					// invalid if no move or if already touched slot (keep slot type next to special OR slot already touched OR special slot > normal slot)
					if (!alreadyTouchedPositions.Contains(validMove.a) && !alreadyTouchedPositions.Contains(validMove.b) && (logic.Board[validMove.a].value == SlotValueType.Normal || (logic.Board[validMove.b].value == SlotValueType.Normal)))
					{
						// Claiming both swapped cells and every outcome cell keeps later rounds
						// from choosing a move that overlaps this one.
						alreadyTouchedPositions.Add(validMove.a);
						alreadyTouchedPositions.Add(validMove.b);

						foreach (ComboModel combo in validMove.outcomes)
						{
							foreach (Point point in combo.positions) alreadyTouchedPositions.Add(point);
						}

						validMoveFound = true;
						break;
					}

					possibleMoves.Remove(validMove);
				}

				if (validMoveFound)
				{
					response.moves.Add(validMove);
					logic.Board.Swap(validMove.a, validMove.b);
				}
				else
				{
					// With no acceptable move left, the loop stops early, so fewer than
					// maxNumberOfMatches swaps can happen.
					break;
				}
			}

			// Counts the swaps actually made: with 7 configured but only 4 found, Steps is 4.
			Steps = response.moves.Count;

			// Combos are gathered once, on the board after all swaps.
			response.combos = BoardAnalyzer.GetAllCombos(logic);

			response.onDoneCallback = () => {
				// With no combos, the move ends instead of destroying anything.
				if (response.combos.Count > 0) logic.DestroyMatches(response.combos);
				else logic.EndMove();
			};

			logic.PerformAutoMatch(response);
		}
	}
}
