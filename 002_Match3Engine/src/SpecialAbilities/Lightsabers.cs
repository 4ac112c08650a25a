/*
 * Links matching cells with lightsaber lines. Starting from a chosen target slot, Use finds every
 * board position that matches it and pairs neighbouring matches along each column and then each
 * row. It destroys every cell each pair spans. The endpoint pairs go into sourcePairs and the
 * cells into allToDestroy, which is de-duplicated and handed to GameLogic.DestroyMatches as one
 * ability combo. ValidateTarget and FillPosition only accept a target whose matches put at least
 * two positions on a shared line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;

namespace Match3Engine.SpecialAbilities
{
	[Serializable]
	public class Lightsabers : SpecialAbility
	{
		/// <summary>
		/// Rebuilt on every Use; a cell where a column span and a row span cross is added twice,
		/// and Distinct removes the duplicate.
		/// </summary>
		public List<Point> allToDestroy;
		/// <summary>
		/// Each entry is two points in one column or row; a lone match is stored as the same point
		/// twice.
		/// </summary>
		public List<List<Point>> sourcePairs;

		public Lightsabers(PlayerControl player) : base(player, 1) { }

		public override void Use(GameLogic logic)
		{
			base.Use(logic);

			allToDestroy = new List<Point>();
			sourcePairs = new List<List<Point>>();

			var targetSlot = logic.Board[Positions[0]];
			var founds = logic.Board.Where(slot => slot.MatchesWithSlot(targetSlot));

			for (var x = 0; x < logic.Board.Columns; x++)
			{
				// Sorting by y makes consecutive entries bound each gap. Example: matches at y=1,
				// 3 and 6 give spans 1–3 and 3–6, so y=3 is added twice.
				var found = founds.FindAll(p => p.x == x).OrderBy(p => p.y).ToList();
				if (found.Count > 1)
				{
					for (int i = 0; i < found.Count - 1; i++)
					{
						var source = found[i];
						var source2 = found[i + 1];
						sourcePairs.Add(new List<Point> { source, source2 });

						for (int y = source.y; y <= source2.y; y++)
						{
							var pos = new Point(x, y);
							if (logic.Board[pos].CanParticipateInMatches())
								allToDestroy.Add(pos);
						}
					}
				}
				else if (found.Count == 1)
				{
					// A lone match still destroys itself, added without the
					// CanParticipateInMatches check that span cells get.
					sourcePairs.Add(new List<Point> { found[0], found[0] });
					allToDestroy.Add(new Point(found[0].x, found[0].y));
				}
			}

			for (var y = 0; y < logic.Board.Rows; y++)
			{
				var found = founds.FindAll(p => p.y == y).OrderBy(p => p.x).ToList();
				if (found.Count > 1)
				{
					for (int i = 0; i < found.Count - 1; i++)
					{
						var source = found[i];
						var source2 = found[i + 1];
						sourcePairs.Add(new List<Point> { source, source2 });

						for (int x = source.x; x <= source2.x; x++)
						{
							var pos = new Point(x, y);
							if (logic.Board[pos].CanParticipateInMatches())
								allToDestroy.Add(pos);
						}
					}
				}
				else if (found.Count == 1)
				{
					sourcePairs.Add(new List<Point> { found[0], found[0] });
					allToDestroy.Add(new Point(found[0].x, found[0].y));
				}
			}

			allToDestroy = allToDestroy.Distinct().ToList();
			logic.DestroyMatches(new ComboModel(ComboType.Ability, allToDestroy, Positions[0], SpecialAbilityType.Lightsabers));
		}

		/// <summary>
		/// True when some matching position has a different matching position in its row or column,
		/// so Use will draw at least one real span.
		/// </summary>
		public static bool ValidateTarget(GameLogic logic, Point target)
		{
			var targetSlot = logic.Board[target];
			var founds = logic.Board.Where(slot => slot.MatchesWithSlot(targetSlot));
			foreach (var source in founds)
			{
				if (founds.Exists(p => p != source && (p.x == source.x || p.y == source.y)))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Short-circuiting means base.FillPosition only runs once the slot is matchable, has no
		/// second colour and passes ValidateTarget.
		/// </summary>
		public override bool FillPosition(GameLogic logic, Point position)
		{
			return logic.Board[position].CanParticipateInMatches()
				&& logic.Board[position].color2 == SlotColor.None
				&& ValidateTarget(logic, position)
				&& base.FillPosition(logic, position);
		}
	}
}
