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

		[Fact]
		public void FrozenFeudKeepsItsFrozenTiles()
		{
			Start("FrozenFeudBoard");
			Assert.Equal(3, logic.Board.Where(slot => slot.hitPoints > 1).Count);
			for (int i = 0; i < 6; i++)
				PlayPossibleMove();
			Assert.Equal(3, logic.Board.Where(slot => slot.hitPoints > 1).Count);
		}

		[Fact]
		public void BuriedTreasureStartsWithFiveTreasureCells()
		{
			Start("BuriedTreasureBoard", seed: 4);
			Assert.Equal(5, logic.Board.Where((x, y) => logic.Board.GetCell(x, y).cellType == CellType.BuriedTreasure
				|| logic.Board.GetCell(x, y).cellType == CellType.BuriedTreasureNoLuck).Count);
		}

		[Fact]
		public void BottomRowDisappearEndsTheLastMoveOnce()
		{
			Start("BottomRowDisappearBoard");
			while (!events.Contains("turnEnd"))
				PlayPossibleMove();
			// The last move's two bottom-row passes end that move once, and the turn passes to the opponent.
			Assert.Equal(events.Count(e => e == "valid"), events.Count(e => e == "moveEnd"));
			Assert.Equal(1, Current.Index);
		}
	}
}
