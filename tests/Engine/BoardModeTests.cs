using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using Xunit;

namespace Tests.Engine
{
	public class BoardModeTests : EngineTestBase
	{
		public static IEnumerable<object[]> Arenas => Config.general.arenas.Select(a => new object[] { a.id });

		[Theory]
		[MemberData(nameof(Arenas))]
		public void EachArenaPlaysItsBoardModeToTheEnd(string arenaId)
		{
			Start(arenaId);
			BoardModelName mode = Config.general.GetArenaConfigById(arenaId).GetBoardModelName();
			Assert.Equal(mode == BoardModelName.None ? "BoardModel" : mode.ToString(), logic.Board.GetType().Name);

			PlayToEnd();

			Assert.True(gameEnded);
			bool hasEvents = new[] { "onGameStart", "onTurnStart", "onMoveStart", "onMoveEnd" }
				.Any(name => logic.Board.GetType().GetMethod(name).DeclaringType != typeof(BoardModel));
			// Tetris raises its event only on a full row of its colour; the painting shows as cell conversions.
			Assert.Equal(hasEvents, events.Contains("boardEvent") || events.Contains("cellsConversion"));
		}
	}
}
