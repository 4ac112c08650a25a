/*
 * Replays the player's recent destructions. Use takes the last movesCount entries of
 * DestroyedPositionsHistory, flattens them and destroys them as one ability combo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;

namespace Match3Engine.SpecialAbilities
{
	[Serializable]
	public class ReplayExplosions : SpecialAbility
	{
		private int movesCount;

		public List<List<Point>> explodedMoves;

		public ReplayExplosions(PlayerControl player) : base(player, 0)
		{
			movesCount = 99;
			if (Config.additionalParams != null)
			{
				var movesCountParam = Config.additionalParams.FirstOrDefault(param => param.key == "movesCount");
				movesCount = movesCountParam != null ? Convert.ToInt32(movesCountParam.value) : 99;
			}
		}

		/// <summary>
		/// Only marks the ability active, without running the base activation.
		/// </summary>
		internal override void Activate(GameLogic logic)
		{
			IsActivated = true;
		}

		public override void Use(GameLogic logic)
		{
			base.Use(logic);

			// Example: with 120 history entries and movesCount 99, skip is 21; with 40 entries,
			// skip is 0 and all are replayed.
			var skip = Math.Max(0, player.Model.DestroyedPositionsHistory.Count() - movesCount);
			explodedMoves = player.Model.DestroyedPositionsHistory.Skip(skip).ToList();

			var allSourceCells = explodedMoves.SelectMany(p => p).ToList();
			logic.DestroyMatches(new ComboModel(ComboType.Ability, allSourceCells, allSourceCells[0], SpecialAbilityType.ReplayExplosions));
		}
	}
}
