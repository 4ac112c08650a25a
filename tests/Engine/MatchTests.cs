using System.Linq;
using Match3Engine.Data;
using Xunit;

namespace Tests.Engine
{
	public class MatchTests : EngineTestBase
	{
		[Fact]
		public void TwoPlayersPlayAMatchToItsWinner()
		{
			Start();
			Assert.Equal(1, moveStarts);
			Assert.Same(players[0], Current);

			Point[] invalid = FindInvalidSwap();
			Current.swapped(invalid[0], invalid[1]);
			Assert.Contains("invalid", events);
			Assert.Equal(2, logic.Moves);
			Assert.Equal(0, players[0].Score);

			PlayPossibleMove();
			Assert.Contains("destroyed", events);
			Assert.True(players[0].Score > 0);
			Assert.DoesNotContain(logic.Board, slot => slot.color == SlotColor.Empty);

			PlayToEnd();
			Assert.True(gameEnded);
			Assert.Equal(0, logic.Turns);
			Assert.Equal(logic.TurnsTotal, events.Count(e => e == "turnEnd"));
			Assert.True(moveStarts >= logic.TurnsTotal * logic.gameRules.movesPerTurn);
			GameState expected = players[0].Score > players[1].Score ? GameState.Player1Win : GameState.Player2Win;
			Assert.Equal(expected, logic.CurrentGameState);
			Assert.False(logic.IsActive);
		}
	}
}
