/*
 * Fires rays from every cell matching the yellow color, each heading in a randomly chosen
 * direction, and destroys every match-capable cell the rays cross. Directions come from
 * logic.Random, horizontal only unless the allowUpAndDown parameter is true. Use records each
 * source's direction and ray cells in public dictionaries before passing the merged set to
 * DestroyMatches as one ability combo.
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
	public class AllAboard : SpecialAbility
	{
		public Dictionary<Point, SlotStatusType> directions;
		public Dictionary<Point, List<Point>> sourceToDestroyed;
		private SlotColor color = SlotColor.Yellow;

		public AllAboard(PlayerControl player) : base(player, 0) { }

		public override bool CheckAvailability(GameLogic logic)
		{
			return logic.Board.Where(slot => slot.MatchesWithColor(color)).Count > 0;
		}

		public override void Use(GameLogic logic)
		{
			base.Use(logic);

			var allowedDirections = new List<SlotStatusType> { SlotStatusType.Right, SlotStatusType.Left };
			// The allowUpAndDown parameter is optional; with no additional params or no such key,
			// only Left and Right are allowed.
			var allowUpAndDownParam = Config.additionalParams != null ? Config.additionalParams.FirstOrDefault(param => param.key == "allowUpAndDown") : null;
			var allowUpAndDown = allowUpAndDownParam != null ? Convert.ToBoolean(allowUpAndDownParam.value) : false;

			if (allowUpAndDown)
			{
				allowedDirections.Add(SlotStatusType.Up);
				allowedDirections.Add(SlotStatusType.Down);
			}

			directions = new Dictionary<Point, SlotStatusType>();
			sourceToDestroyed = new Dictionary<Point, List<Point>>();
			var sources = new List<Point>();
			for (var x = 0; x < logic.Board.Columns; x++)
			{
				for (var y = 0; y < logic.Board.Rows; y++)
				{
					if (logic.Board[x, y].MatchesWithColor(color))
					{
						var source = new Point(x, y);
						sources.Add(source);
						directions.Add(source, allowedDirections.Sample(logic.Random));
					}
				}
			}

			var allToDestroy = new List<Point>();

			foreach (var source in sources)
			{
				var destination = new Point();
				switch (directions[source])
				{
					case SlotStatusType.Up:
						// Up maps to a smaller y, Down to a larger one.
						destination = new Point(0, -1);
						break;
					case SlotStatusType.Right:
						destination = new Point(1, 0);
						break;
					case SlotStatusType.Down:
						destination = new Point(0, 1);
						break;
					case SlotStatusType.Left:
					default:
						destination = new Point(-1, 0);
						break;
				}

				var destroyed = new List<Point>();

				var converterPosition = source;
				// The ray includes the source itself and stops once Board.Exists fails; e.g.
				// source (2,3) going Right on a 5-column board visits (2,3), (3,3) and (4,3).
				while (logic.Board.Exists(converterPosition))
				{
					if (logic.Board[converterPosition].CanParticipateInMatches())
					{
						destroyed.Add(converterPosition);
						// Crossing rays share cells, so the merged list is deduplicated while each
						// source's own list keeps its whole ray.
						if (!allToDestroy.Contains(converterPosition))
							allToDestroy.Add(converterPosition);
					}

					converterPosition += destination;
				}

				sourceToDestroyed.Add(source, destroyed);
			}

			// The first source found in the column-by-column scan is passed as the combo's origin.
			logic.DestroyMatches(new ComboModel(ComboType.Ability, allToDestroy, sources[0], SpecialAbilityType.AllAboard));
		}
	}
}
