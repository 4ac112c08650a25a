/*
 * Hammer is a board ability that takes one chosen cell. Using it sends that single cell through
 * the normal match-destruction path as an ability combo, and it only accepts cells whose piece can
 * take part in matches.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Models;
using Match3Engine.Data;

namespace Match3Engine.BoardAbilities
{
	[Serializable]
	public class Hammer : BoardAbility
	{
		public Hammer(PlayerControl player)
			: base(player, 1)
		{
		}

		public override void Use(GameLogic logic)
		{
			base.Use(logic);
			// The chosen cell is both the only combo member and its origin.
			logic.DestroyMatches(new ComboModel(ComboType.Ability, new List<Point> { Positions[0] }, Positions[0], BoardAbilityType.Hammer));
		}

		public override bool FillPosition(GameLogic logic, Point position)
		{
			if (!logic.Board[position].CanParticipateInMatches())
			{
				return false;
			}
			return base.FillPosition(logic, position);
		}
	}
}
