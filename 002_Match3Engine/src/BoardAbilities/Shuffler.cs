/*
 * Shuffler is a board ability that takes no chosen cells; using it runs the shared use step and
 * then shuffles the whole board.
 */
using System;

namespace Match3Engine.BoardAbilities
{
	[Serializable]
	public class Shuffler : BoardAbility
	{
		public Shuffler(PlayerControl player)
			: base(player, 0)
		{
		}

		public override void Use(GameLogic logic)
		{
			base.Use(logic);
			logic.ShuffleBoard();
		}
	}
}
