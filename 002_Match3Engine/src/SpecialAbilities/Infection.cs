/*
 * Spreads an infection in waves from the ability's first position to neighbouring match-capable
 * cells, then destroys every infected cell as one ability combo. Each roll that passes lowers the
 * spread chance, and sourceCellToInfected records which cells each infected cell passed the
 * infection to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Utils;

namespace Match3Engine.SpecialAbilities
{
	[Serializable]
	public class Infection : SpecialAbility
	{
		public Dictionary<Point, List<Point>> sourceCellToInfected;
		public List<Point> allInfected = new List<Point>();

		public Infection(PlayerControl player) : base(player, 1) { }

		public override void Use(GameLogic logic)
		{
			base.Use(logic);

			sourceCellToInfected = new Dictionary<Point, List<Point>>();
			allInfected = new List<Point>();

			var affected = new List<Point> { Positions[0] };

			var chance = 100;

			// Steps ends up as the number of waves, including the last one that infects nothing
			// new.
			Steps = 0;

			while (affected.Count > 0)
			{
				Steps++;
				var newAffected = new List<Point>(affected);
				affected.Clear();

				foreach (var position in newAffected)
				{
					// Two cells in one wave can both add the same neighbour, so it may arrive
					// twice; this check keeps allInfected unique.
					if (!allInfected.Contains(position))
						allInfected.Add(position);

					sourceCellToInfected[position] = new List<Point>();
					var directions = new List<Point> { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) };
					directions = directions.Shuffle(logic.Random);

					foreach (var direction in directions)
					{
						// A failed roll skips the neighbour and leaves the chance as it is; a
						// passed roll lowers it whether or not the neighbour gets infected.
						if(!logic.Random.Chance(chance))
							continue;

						var pos = position + direction;

						if (logic.Board.Exists(pos) && logic.Board[pos].CanParticipateInMatches() && !allInfected.Contains(pos))
						{
							affected.Add(pos);
							sourceCellToInfected[position].Add(pos);
						}

						var reductionParam = Config.additionalParams?.FirstOrDefault(param => param.key == "nextInfectionReductionFactor");
						var nextInfectionReductionFactor = reductionParam != null ? Convert.ToInt32(reductionParam.value) : 4;
						// With the default factor 4 the chance runs 100, 75, 57, 43, 33, 25, 19,
						// then falls by 5 per passed roll.
						chance = chance - Math.Max(chance / nextInfectionReductionFactor, 5);
					}
				}
			}

			logic.DestroyMatches(new ComboModel(ComboType.Ability, new List<Point>(allInfected), Positions[0], SpecialAbilityType.Infection));
		}

		public override bool FillPosition(GameLogic logic, Point position)
		{
			// A position is accepted only if its cell can take part in matches and the base rule
			// also accepts it.
			return logic.Board[position].CanParticipateInMatches() && base.FillPosition(logic, position);
		}
	}
}
