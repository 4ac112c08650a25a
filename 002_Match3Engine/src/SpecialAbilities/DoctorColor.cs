/*
 * Recolors the board in chained steps: each step turns every eligible slot of one color into the
 * next color of a chosen path, resolves any matches that form, then moves on. Use scores each
 * usable path by running it on a cloned game, then picks one whose gain lies near a configured
 * target, widening the allowed distance over several attempts. MakeColorSwaps drives the steps
 * recursively through conversion and destruction callbacks and consumes its color list as it goes.
 * Only the real run ends the move.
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
	[Serializable]
	public class DoctorColor : SpecialAbility
	{
		/// <summary>
		/// Four-color paths, used when colorAmount is not 3. Each getter call builds fresh lists,
		/// so callers may remove entries from the result without affecting later calls.
		/// </summary>
		private List<List<SlotColor>> ColorPathsFourColors
		{
			get
			{
				return new List<List<SlotColor>>{
					new List<SlotColor>{ SlotColor.Purple, SlotColor.Green, SlotColor.Orange, SlotColor.Red },
					new List<SlotColor>{ SlotColor.Purple, SlotColor.Orange, SlotColor.Green, SlotColor.Red },
					new List<SlotColor>{ SlotColor.Purple, SlotColor.Red, SlotColor.Orange, SlotColor.Green },
					new List<SlotColor>{ SlotColor.Purple, SlotColor.Orange, SlotColor.Red, SlotColor.Green },
					new List<SlotColor>{ SlotColor.Green, SlotColor.Orange, SlotColor.Red, SlotColor.Purple },
					new List<SlotColor>{ SlotColor.Green, SlotColor.Purple, SlotColor.Orange, SlotColor.Red },
					new List<SlotColor>{ SlotColor.Green, SlotColor.Red, SlotColor.Purple, SlotColor.Orange },
					new List<SlotColor>{ SlotColor.Green, SlotColor.Orange, SlotColor.Purple, SlotColor.Red },
					new List<SlotColor>{ SlotColor.Red, SlotColor.Purple, SlotColor.Orange, SlotColor.Green },
					new List<SlotColor>{ SlotColor.Red, SlotColor.Orange, SlotColor.Purple, SlotColor.Green },
					new List<SlotColor>{ SlotColor.Red, SlotColor.Green, SlotColor.Orange, SlotColor.Purple },
					new List<SlotColor>{ SlotColor.Red, SlotColor.Purple, SlotColor.Green, SlotColor.Orange },
					new List<SlotColor>{ SlotColor.Orange, SlotColor.Purple, SlotColor.Green, SlotColor.Red },
					new List<SlotColor>{ SlotColor.Orange, SlotColor.Red, SlotColor.Green, SlotColor.Purple }
				};
			}
		}

		/// <summary>
		/// Three-color paths. A path of n colors yields n-1 conversions: for example, Purple,
		/// Green, Orange turns Purple into Green, then Green into Orange.
		/// </summary>
		private List<List<SlotColor>> ColorPaths
		{
			get
			{
				return new List<List<SlotColor>>{
					new List<SlotColor>{ SlotColor.Purple, SlotColor.Green, SlotColor.Orange },
					new List<SlotColor>{ SlotColor.Purple, SlotColor.Orange, SlotColor.Green },
					new List<SlotColor>{ SlotColor.Purple, SlotColor.Red, SlotColor.Orange },
					new List<SlotColor>{ SlotColor.Purple, SlotColor.Orange, SlotColor.Red },
					new List<SlotColor>{ SlotColor.Green, SlotColor.Orange, SlotColor.Red },
					new List<SlotColor>{ SlotColor.Green, SlotColor.Purple, SlotColor.Orange },
					new List<SlotColor>{ SlotColor.Green, SlotColor.Red, SlotColor.Purple },
					new List<SlotColor>{ SlotColor.Green, SlotColor.Orange, SlotColor.Purple },
					new List<SlotColor>{ SlotColor.Red, SlotColor.Purple, SlotColor.Orange },
					new List<SlotColor>{ SlotColor.Red, SlotColor.Orange, SlotColor.Purple },
					new List<SlotColor>{ SlotColor.Red, SlotColor.Green, SlotColor.Orange },
					new List<SlotColor>{ SlotColor.Red, SlotColor.Purple, SlotColor.Green },
					new List<SlotColor>{ SlotColor.Orange, SlotColor.Purple, SlotColor.Green },
					new List<SlotColor>{ SlotColor.Orange, SlotColor.Red, SlotColor.Green }
				};
			}
		}

		/// <summary>
		/// State of the step in progress. MakeColorSwaps overwrites these on every step, simulated
		/// runs included.
		/// </summary>
		public List<Point> convertPositions;
		public SlotColor sourceColor;
		public SlotColor targetColor;
		public bool isLast;

		int maxScore;
		int minScore;
		int colorAmount;
		/// <summary>
		/// Any value other than "lowest" or "highest" selects a seeded random pick in Use.
		/// </summary>
		string pickBehavior = "random";
		private int scoreTarget;
		private int scoreDistance;

		private int scoreDistanceIncrease;
		private int scoreDistanceIncreaseAttempts;

		/// <summary>
		/// Sets defaults first, then overrides each one from Config.additionalParams when a
		/// parameter with the matching key exists; a missing key keeps its default.
		/// </summary>
		public DoctorColor(PlayerControl player) : base(player) {
			maxScore = 99;
			minScore = 15;
			pickBehavior = "random";
			colorAmount = 3;
			scoreTarget = 20;
			scoreDistance = 10;
			scoreDistanceIncrease = 5;
			scoreDistanceIncreaseAttempts = 3;

			if (Config.additionalParams != null) {
				SpecialAbilityModelParam p = Config.additionalParams.FirstOrDefault(param => param.key == "maxScore");
				maxScore = p != null ? Convert.ToInt32(p.value) : maxScore;

				p = Config.additionalParams.FirstOrDefault(param => param.key == "minScore");
				minScore = p != null ? Convert.ToInt32(p.value) : minScore;

				p = Config.additionalParams.FirstOrDefault(param => param.key == "colorAmount");
				colorAmount = p != null ? Convert.ToInt32(p.value) : colorAmount;

				p = Config.additionalParams.FirstOrDefault(param => param.key == "pickBehavior");
				pickBehavior = p != null ? Convert.ToString(p.value) : pickBehavior;

				p = Config.additionalParams.FirstOrDefault(param => param.key == "scoreTarget");
				if (p != null) scoreTarget = Convert.ToInt32(p.value);

				p = Config.additionalParams.FirstOrDefault(param => param.key == "scoreDistance");
				if (p != null) scoreDistance = Convert.ToInt32(p.value);

				p = Config.additionalParams.FirstOrDefault(param => param.key == "scoreDistanceIncrease");
				if (p != null) scoreDistanceIncrease = Convert.ToInt32(p.value);

				p = Config.additionalParams.FirstOrDefault(param => param.key == "scoreDistanceIncreaseAttempts");
				if (p != null) scoreDistanceIncreaseAttempts = Convert.ToInt32(p.value);
			}
		}

		/// <summary>
		/// Counts each color on the board and drops every path that contains an absent color, so a
		/// path is kept only if all its colors occur at least once.
		/// </summary>
		private List<List<SlotColor>> AvailableColorPaths(GameLogic logic)
		{
			Dictionary<SlotColor, int> colorsAmount = new Dictionary<SlotColor, int>();
			foreach (SlotModel slot in logic.Board)
			{
				if (!colorsAmount.ContainsKey(slot.color)) colorsAmount[slot.color] = 0;
				colorsAmount[slot.color]++;
			}

			// Any colorAmount other than 3 selects the four-color paths.
			List<List<SlotColor>> paths = colorAmount == 3 ? ColorPaths : ColorPathsFourColors;
			paths.RemoveAll(colors => colors.Any(c => !colorsAmount.ContainsKey(c)
                || colorsAmount[c] <= 0));
            return paths;
		}

		/// <summary>
		/// The ability is usable while at least one path has all its colors on the board.
		/// </summary>
		public override bool CheckAvailability(GameLogic logic)
		{
			return AvailableColorPaths(logic).Count > 0;
		}

		public override void Use(GameLogic logic)
		{
			base.Use(logic);

			Steps = colorAmount;

			List<List<SlotColor>> availableColorPaths = AvailableColorPaths(logic);
		    var pathToCombos = new Dictionary<List<SlotColor>, int>();
			var pathToSpecials = new Dictionary<List<SlotColor>, int>();
			var pathToScores = new Dictionary<List<SlotColor>, int>();
			for (int i = 0; i < availableColorPaths.Count; i++)
			{
				// Each path runs on its own clone. The destruction handler calls onDoneCallback at
				// once, so each destruction's continuation runs right away.
				GameLogic simulatedLogic = logic.Clone();
				simulatedLogic.onDestroyed += (DestructionResponse r) => r.onDoneCallback();
				// A copy is passed because MakeColorSwaps removes colors from its list, while the
				// original list serves as the dictionary key.
				MakeColorSwaps(simulatedLogic, new List<SlotColor>(availableColorPaths[i]), true);
				// The score is the player's score gain in the simulation plus 3 for each special
				// slot left on the board.
				pathToScores[availableColorPaths[i]] = GetSpecialsLeftScore(simulatedLogic) + simulatedLogic.CurrentPlayer.Score - player.Score;
			}

		    List<SlotColor> lastPath = null;
            // With the defaults (target 20, distance 10, increase 5, 3 attempts), the accepted
            // windows are 10..30, then 5..35, then 0..40. The first attempt that finds any path
            // decides.
            for (int scoreDistanceIncreaseAttempt = 0; scoreDistanceIncreaseAttempt < scoreDistanceIncreaseAttempts; scoreDistanceIncreaseAttempt++)
		    {
		        var currScoreDistance =
					scoreDistance + scoreDistanceIncrease * scoreDistanceIncreaseAttempt;
			    var filteredPathToScores = pathToScores.Keys.Where(k => Math.Abs(pathToScores[k] - scoreTarget) <= currScoreDistance).ToList();
			    if (filteredPathToScores.Count > 0)
			    {
				    if (pickBehavior == "lowest")
					    lastPath = filteredPathToScores.OrderBy(k => pathToScores[k]).First();
				    else if (pickBehavior == "highest")
					    lastPath = filteredPathToScores.OrderBy(k => pathToScores[k]).Last();
				    else
					    lastPath = filteredPathToScores.Sample(new RandomWrapper((int)logic.Random.Seed));

				    break;
			    }
		    }

		    // If no path fell in any window, the highest-scoring path is used.
		    if (lastPath == null)
		    {
			    lastPath = pathToScores.Keys.OrderBy(k => pathToScores[k]).Last();
		    }

			// The real run consumes lastPath itself, since it is not needed afterwards.
			MakeColorSwaps(logic, lastPath, false);
		}

		void MakeColorSwaps(GameLogic logic, List<SlotColor> colors, bool isSimulate)
		{
			sourceColor = colors[0];
			targetColor = colors[1];
			colors.RemoveAt(0);
			// After the source color is removed, a list of two or more colors means another
			// conversion follows. A single remaining color marks this as the last step.
			bool haveNext = colors.Count > 1;
			isLast = !haveNext;

			// Only source-colored slots that are not BoardSpecial and have exactly 1 hit point
			// convert. They are ordered by squared distance from x=3, y=-1: for example, (3,0)
			// gives 1 and (0,0) gives 10.
			convertPositions = logic.Board
				.Where(slot => slot.MatchesWithColor(sourceColor)
				        && slot.value != SlotValueType.BoardSpecial && slot.hitPoints == 1)
				.OrderBy(p => (p.x - 3) * (p.x - 3) + (p.y + 1) * (p.y + 1))
				.ToList();

			List<ConvertSlotModel> convertedSlots = new List<ConvertSlotModel>();
			foreach (Point p in convertPositions)
			{
				SlotModel newSlot = logic.Board[p].ToColor(targetColor);
				// The converted slot's score comes from the rules' per-color override when one
				// exists for the target color, otherwise 1.
				if (logic.gameRules.colorScoreOverride != null && logic.gameRules.colorScoreOverride.ContainsKey(targetColor))
					newSlot.score = (byte)logic.gameRules.colorScoreOverride[targetColor];
				else
					newSlot.score = 1;

				convertedSlots.Add(new ConvertSlotModel(newSlot, p, ConvertType.Both));
			}

			ConversionModel conversion = new ConversionModel(convertedSlots, ConversionOrigin.AbilityActivated,
				SpecialAbilityType.DoctorColor, () =>
				{
					// After the conversion, any matches it formed are destroyed first, and only
					// then does the next step run, on the same shrinking colors list. Simulated
					// runs never end the move.
					List<ComboModel> combos = BoardAnalyzer.GetAllCombos(logic);
					if (combos.Count > 0)
					{
						logic.DestroyMatches(combos, 0, () =>
						{
							if (haveNext)
							{
								MakeColorSwaps(logic, colors, isSimulate);
							}
							else
							{
								if (!isSimulate)
								{
									logic.EndMove();
								}
							}
						});
					}
					else if (haveNext)
					{
						MakeColorSwaps(logic, colors, isSimulate);
					}
					else
					{
						if (!isSimulate)
						{
							logic.EndMove();
						}
					}
				});
			logic.ConvertSlots(conversion);
		}
		/// <summary>
		/// Adds 3 for each Row, Column, Bomb or Fireworks slot and 0 for any other slot; for
		/// example, two bombs and a row give 9.
		/// </summary>
		private int GetSpecialsLeftScore(GameLogic logic)
		{
			return logic.Board.Sum(slot => {
					var specialLeftScore = 0;
					switch (slot.value) {
						case SlotValueType.Row:
						specialLeftScore += 3;
						break;
						case SlotValueType.Column:
						specialLeftScore += 3;
						break;
						case SlotValueType.Bomb:
						specialLeftScore += 3;
						break;
						case SlotValueType.Fireworks:
						specialLeftScore += 3;
						break;
					}
				return specialLeftScore;
			});
		}
	}
}
