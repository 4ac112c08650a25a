/*
 * Picks three slots through the board's prioritized random pick, with both filters rejecting
 * nothing. It then destroys a plus-shaped area around each slot, passing all of them to the logic
 * as one batch.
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
	public class B52Bomber : SpecialAbility
	{

		public B52Bomber (PlayerControl player) : base (player)
		{
		}

		public override void Use (GameLogic logic)
		{
			base.Use (logic);

			List<Point> points = logic.Board.GetSlotPrioritize(logic.Random, 3, (x,y) => { return false; }, (x,y) => { return false; });
			List<ComboModel> combos = new List<ComboModel>();
			foreach (Point point in points)
                combos.Add(new ComboModel(ComboType.Ability, logic.Board.GetPlus(point, true, true), point, SpecialAbilityType.B52Bomber));

			logic.DestroyMatches(combos);
		}
	}
}
