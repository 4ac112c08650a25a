/*
 * In every column that holds a purple-matching slot, it takes the first such slot found scanning
 * from y = 0. It clears every matchable slot from y = 0 through that slot's row, all as one
 * ability combo.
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
	public class BalloonBlast : SpecialAbility
	{

		private SlotColor color = SlotColor.Purple;

		public BalloonBlast (PlayerControl player) : base (player)
		{

		}

        public override bool CheckAvailability(GameLogic logic)
        {
			// Available only while at least one slot matches purple.
			return logic.Board.Where(slot => slot.MatchesWithColor(color)).Count > 0;
        }

        public override void Use (GameLogic logic)
		{
			base.Use (logic);
			List<Point> toDestroy = new List<Point>();
			for (int x = 0; x < logic.Board.Columns; x++) {
				for (int y = 0; y < logic.Board.Rows; y++) {
					if (logic.Board [x, y].MatchesWithColor (color)) {
						toDestroy.Add (new Point (x, y));
						// The break keeps one slot per column: the one with the lowest y.
						break;
					}
				}
			}

			List<Point> outcome = new List<Point> ();
			foreach (Point point in toDestroy) {
				for (int y = 0; y <= point.y; y++)
					if (logic.Board [point.x, y].CanParticipateInMatches ())
						outcome.Add (new Point (point.x, y));
			}

			// The first column's hit becomes the combo origin.
			logic.DestroyMatches (new ComboModel (ComboType.Ability, outcome, toDestroy [0], SpecialAbilityType.BalloonBlast));
		}
	}
}
