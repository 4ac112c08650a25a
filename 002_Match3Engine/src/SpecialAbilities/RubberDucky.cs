/*
 * Destroys the whole row through a point whose coordinates are both Rows - 1, as a single ability
 * combo with that point as origin.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Data;
using Match3Engine.Models;
using Match3Engine.Responses;
using Match3Engine.Utils;


namespace Match3Engine.SpecialAbilities
{
	[System.Serializable]
	public class RubberDucky : SpecialAbility
	{

		public RubberDucky (PlayerControl player) : base (player)
		{
		}

		public override void Use (GameLogic logic)
		{
			base.Use (logic);

			Point point = new Point(logic.Board.Rows - 1, logic.Board.Rows - 1);
			List<Point> outcome = logic.Board.GetRow(point, true, true);

			logic.DestroyMatches(new ComboModel(ComboType.Ability, outcome, point, SpecialAbilityType.RubberDucky));
		}
	}
}
