/*
 * Runs a repeated auto-rotation ability. Each pass tries every 2x2 block of the board, rotated
 * both ways, on a cloned game and scores the resulting combos. It then greedily picks high-scoring
 * blocks that do not overlap and applies them to the real board in one conversion. That
 * conversion's callback either starts the next pass, using the new board score as the bar to beat,
 * or finishes by destroying matches or ending the move. Settings come from the ability config's
 * additional params, and rotationGroups holds only the blocks chosen in the latest pass.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Utils;

namespace Match3Engine.SpecialAbilities
{
	[Serializable]
	public class JeevesBot : SpecialAbility
	{
		public bool isLast;
		public List<JeevesBotRotationGroup> rotationGroups;
		/// <summary>
		/// Maximum number of passes; the "iterates" param overrides it.
		/// </summary>
		public int iterations = 20;
		/// <summary>
		/// When true, pieces already in combos of more than three are left untouched.
		/// </summary>
		public bool preventDestroyLongCombos = true;

		public JeevesBot(PlayerControl player) : base(player)
		{
			if (Config.additionalParams != null) {
				var iterates = Config.additionalParams.FirstOrDefault(param => param.key == "iterates");
				iterations = iterates != null ? System.Convert.ToInt32(iterates.value) : iterations;

				var preventDestroyLongCombosModel = Config.additionalParams.FirstOrDefault(param => param.key == "preventDestroyLongCombos");
				preventDestroyLongCombos = preventDestroyLongCombosModel != null ? System.Convert.ToBoolean(preventDestroyLongCombosModel.value) : preventDestroyLongCombos;
			}

			this.rotationGroups = new List<JeevesBotRotationGroup>();
		}

        public override void Use(GameLogic logic)
		{
			base.Use(logic);

			this.RotatePieces(logic, 0);
		}

		private void RotatePieces(GameLogic logic, int currentScore, int iterateIndex = 0)
		{
			// ----- Prepare ------

			var scores = new List<int>();
			this.rotationGroups = new List<JeevesBotRotationGroup>();

			// All available positions
			var positionsToWork = new List<List<Point>>();

			// prevent desrtoy long combos
			var longCombosPositions = new List<Point>();
			// Long-combo positions are collected once per pass, from the board as it stands before
			// any rotation.
			if (preventDestroyLongCombos == true) {
				var combos = BoardAnalyzer.GetAllCombos(logic, null);
				foreach (var combo in combos) {
					if (combo.positions.Count > 3) {
						longCombosPositions.AddRange(combo.positions);
					}
				}
			}

			// Bounds stop one short so x+1 and y+1 stay on the board; a 3x3 board gives 4 blocks,
			// which is 8 candidates.
			for (int x=0; x<logic.Board.Columns-1; x++) {
				for (int y=0; y< logic.Board.Rows-1; y++) {
					var groups = new List<List<Point>>() {
						// Clockwise
						new List<Point>() {
							new Point(x, y),
							new Point(x+1, y),
							new Point(x+1, y+1),
							new Point(x, y+1)
						},
						// Anticlockwise
						new List<Point>() {
							new Point(x, y+1),
							new Point(x+1, y+1),
							new Point(x+1, y),
							new Point(x, y)
						},
					};

					foreach (var group in groups) {
						// Each candidate is tried on its own clone, so trial rotations never touch
						// the real board.
						var clonedLogic = logic.Clone();

						if (
							group.All(
								p => clonedLogic.Board.isPointInBound(p) &&                               // Is not empty slot
								(preventDestroyLongCombos != true || !longCombosPositions.Contains(p))    // (Prevent destroy long combos if enabled)
							)
						) {
							var tempSlot = clonedLogic.Board[group[0]];

							var convertedSlots = new List<ConvertSlotModel>();
							// Moves each piece one step along the list: the piece at group[3] goes
							// to group[0], group[2] to group[3], group[1] to group[2], and
							// group[0]'s piece ends at group[1].
							convertedSlots.Add(new ConvertSlotModel(clonedLogic.Board[group[3]], group[0]));
							convertedSlots.Add(new ConvertSlotModel(clonedLogic.Board[group[2]], group[3]));
							convertedSlots.Add(new ConvertSlotModel(clonedLogic.Board[group[1]], group[2]));
							convertedSlots.Add(new ConvertSlotModel(tempSlot, group[1]));

							clonedLogic.ConvertSlots(new ConversionModel(convertedSlots, ConversionOrigin.AbilityActivated, SpecialAbilityType.JeevesBot, () => {}, null));

							// Evaluate score
							var score = this.GetCombosScore(clonedLogic);
							// Ties with the current score are kept; on the first pass currentScore
							// is 0, so every allowed block becomes a candidate.
							if (score >= currentScore) {
								positionsToWork.Add(group);
								scores.Add(score);
							}
						}
					}
				}
			}

			// ----- Get rotations ------

			var convertedSlotsTotal = new List<ConvertSlotModel>();
			var convertedLogic = logic.Clone();

			// Each rotation adds four conversions, so at most 15 rotations are chosen per pass.
			while (convertedSlotsTotal.Count < 60 && scores.Count > 0) {
				// Get the best score combo as priority
				var max = scores.Max();
				var maxIndexies = new List<int>();

				for (int i=0; i<scores.Count; i++) {
					if (scores[i] == max) {
						maxIndexies.Add(i);
					}
				}

				// Ties for the best score are broken with the game's random source.
				var maxIndex = maxIndexies.Sample(logic.Random);

				// The chosen block shares points with itself, so the loop below also removes it
				// from both lists, which guarantees the while loop ends.
				var positions = positionsToWork[maxIndex];

				// Remove all positions that have at least one duplicate in the current list
				for (int j=0; j<positionsToWork.Count; j++) {
					foreach (var position in positions) {
						if (positionsToWork[j].Contains(position)) {
							positionsToWork.RemoveAt(j);
							scores.RemoveAt(j);

							j--;
							break;
						}
					}
				}

				// A block that does not beat the pass's starting score is still applied while more
				// than six candidates remain; otherwise it is discarded.
				if (max > currentScore || positionsToWork.Count > 6) {
					var jeevesBotRotationGroup = new JeevesBotRotationGroup();
					this.rotationGroups.Add(jeevesBotRotationGroup);
					jeevesBotRotationGroup.positions = new List<Point>(positions);
					// In the clockwise list positions[2] is (x+1,y+1) and positions[1] is (x+1,y);
					// the anticlockwise list has them the other way round.
					jeevesBotRotationGroup.clockwise = positions[2].y > positions[1].y;

					// Slots are read from the unmodified board, which holds because chosen blocks
					// never overlap.
					var tempSlot = logic.Board[positions[0]];

					convertedSlotsTotal.Add(new ConvertSlotModel(logic.Board[positions[3]], positions[0]));
					convertedSlotsTotal.Add(new ConvertSlotModel(logic.Board[positions[2]], positions[3]));
					convertedSlotsTotal.Add(new ConvertSlotModel(logic.Board[positions[1]], positions[2]));
					convertedSlotsTotal.Add(new ConvertSlotModel(tempSlot, positions[1]));

					// Check if contains long combo
					if (preventDestroyLongCombos) {
						// Applies only the newest rotation to convertedLogic, which accumulates
						// every rotation chosen so far, then drops candidates touching any long
						// combo it created.
						var lastRotation = convertedSlotsTotal.GetRange(convertedSlotsTotal.Count-4, 4);
						convertedLogic.ConvertSlots(new ConversionModel(lastRotation, ConversionOrigin.AbilityActivated, SpecialAbilityType.JeevesBot, () => {}, null));

						var aaacombos = BoardAnalyzer.GetAllCombos(convertedLogic, null);
						foreach (var acombo in aaacombos) {
							if (acombo.positions.Count > 3) {
								for (var i=0; i<positionsToWork.Count; i++) {
									foreach (var comboPos in acombo.positions) {
										if (positionsToWork[i].Contains(comboPos)) {
											positionsToWork.RemoveAt(i);
											scores.RemoveAt(i);

											i--;
											break;
										}
									}
								}
							}
						}
					}
				}
			}

			// ----- Rotate -----

			this.isLast = iterateIndex == this.iterations - 1 || convertedSlotsTotal.Count == 0;

			// Extra time is granted only outside AI simulation and only when something rotates.
			if (!logic.isAISimulation && convertedSlotsTotal.Count > 0) {
				logic.AddExtraTime(Config.timeAdditionOnStep);
			}

			// isLast is set on the last allowed pass or when nothing was chosen; in that case the
			// callback finishes, otherwise it rescores the real board and runs the next pass
			// against that score.
			logic.ConvertSlots(new ConversionModel(convertedSlotsTotal, ConversionOrigin.AbilityActivated, SpecialAbilityType.JeevesBot, () =>
			{
				if (!this.isLast) {
					var rawScores = this.GetCombosScore(logic);
					this.RotatePieces(logic, rawScores, iterateIndex + 1);
				} else {
					this.FinishExecution(logic);
				}
			},this));
		}

		/// <summary>
		/// Ends the ability: destroys remaining matches if there are any, otherwise ends the move.
		/// </summary>
		private void FinishExecution(GameLogic logic)
		{
			var matches = BoardAnalyzer.GetAllCombos(logic, null);

			if (matches.Count > 0) {
				logic.DestroyMatches(matches);
			} else {
				logic.EndMove();
			}
		}

		/// <summary>
		/// Squares each combo's summed slot scores, which favours bigger combos: two three-piece
		/// combos of score-10 slots give 900+900 = 1800, while one six-piece combo gives 3600.
		/// </summary>
		private int GetCombosScore(GameLogic logic)
		{
			return BoardAnalyzer.GetAllCombos(logic, null).Sum(
				c => {
					var scoresRaw = c.positions.Sum(
						p => {
							return logic.Board[p].score;
						}
					);

					return scoresRaw * scoresRaw;
				}
			);
		}
	}

	/// <summary>
	/// One chosen 2x2 block: its four points in rotation order and its direction.
	/// </summary>
	public class JeevesBotRotationGroup
	{
		public List<Point> positions;
		public bool clockwise;
	}
}
