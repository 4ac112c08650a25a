/*
 * Runs one explosion for each of six colours. Each picks a random cell of that colour and destroys
 * it together with the cells GetPlus returns around it, all in a single ability combo.
 * sourceCellToExploded maps each chosen source to its exploded cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Models;
using Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.SpecialAbilities
{
	[Serializable]
	public class RainbowExplosion : SpecialAbility
	{
		public Dictionary<Point, List<Point>> sourceCellToExploded;
		/// <summary>
		/// Chance, given to Random.Chance, of rejecting a pick that overlaps earlier explosions;
		/// read from the preventOverlapChances param, 0 when absent.
		/// </summary>
		private int preventOverlapChances;

		public RainbowExplosion(PlayerControl player) : base(player, 0)
		{
			if (Config.additionalParams != null)
			{
				var preventOverlapParam = Config.additionalParams.FirstOrDefault(param => param.key == "preventOverlapChances");
				preventOverlapChances = preventOverlapParam != null ? Convert.ToInt32(preventOverlapParam.value) : 0;
			}
			else
			{
				preventOverlapChances = 0;
			}
		}

		public override void Use(GameLogic logic)
		{
			base.Use(logic);

			sourceCellToExploded = new Dictionary<Point, List<Point>>();
			var allSourceCells = new List<Point>();
			var colors = new SlotColor[] { SlotColor.Red, SlotColor.Green, SlotColor.Blue, SlotColor.Yellow, SlotColor.Orange, SlotColor.Purple };

			foreach (var color in colors)
			{
				// Each colour gets up to 100 picks; if none yields a cell, that colour adds
				// nothing.
				var retries = 100;
				while (retries > 0)
				{
					retries--;
					var result = logic.Board.GetSlotPrioritize(logic.Random, 1, (x, y) => false, (x, y) => !logic.Board[x, y].MatchesWithColor(color));

					if (result.Count > 0)
					{
						var source = result[0];
						var toExplode = logic.Board.GetPlus(source, false, true);
						// An overlapping pick is retried only while retries remain and the chance
						// roll succeeds, so a pick found on the final try is kept even if it
						// overlaps.
						if (retries > 0 && allSourceCells.Exists(p => p == source || toExplode.Contains(p)) && logic.Random.Chance(preventOverlapChances))
							continue;

						sourceCellToExploded[source] = toExplode;
						allSourceCells.Add(source);
						allSourceCells.AddRange(toExplode);
						break;
					}
				}
			}

			allSourceCells = allSourceCells.Distinct().ToList();
			logic.DestroyMatches(new ComboModel(ComboType.Ability, allSourceCells, allSourceCells[0], SpecialAbilityType.RainbowExplosion));
		}
	}
}
