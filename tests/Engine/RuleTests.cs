using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using Xunit;

namespace Tests.Engine
{
	public class RuleTests : EngineTestBase
	{
		[Fact]
		public void FourInARowMakesARowSpecialChargesEnergyAndGivesAnExtraMove()
		{
			Start();
			SetBoard("BB.B", "..B");
			Current.swapped(new Point(2, 1), new Point(2, 0));

			ComboModel combo = destructions[0].combosToDestroy.Single();
			Assert.Equal(ComboType.FourRow, combo.type);
			Assert.Equal(SlotValueType.Row, combo.specialValueCreated.Value.value);
			Assert.Equal(new[] { new Point(2, 0) }, destructions[0].newSpecialItemsAdded);
			Assert.True(destructions[0].gotExtraMove);
			Assert.Equal(2, logic.Moves);
			Assert.True(players[0].Energy >= 3);
			Assert.True(players[0].Score >= 3);
		}

		[Fact]
		public void ThreeOfTheOpponentsColourScoresWithoutEnergy()
		{
			Start();
			SetBoard("RR.", "..R");
			Current.swapped(new Point(2, 1), new Point(2, 0));

			Assert.Equal(ComboType.ComboRow, destructions[0].combosToDestroy.Single().type);
			Assert.False(destructions[0].gotExtraMove);
			Assert.Empty(destructions[0].energyGivenPositions);
			Assert.Equal(3, destructions[0].score);
			Assert.Equal(1, logic.Moves);
		}

		[Fact]
		public void SwappedSpecialsMergeIntoACross()
		{
			Start();
			SetBoard();
			logic.Board[0, 0] = logic.Board[0, 0].ToSpecial(SlotValueType.Row);
			logic.Board[1, 0] = logic.Board[1, 0].ToSpecial(SlotValueType.Column);
			Current.swapped(new Point(0, 0), new Point(1, 0));

			Assert.Equal(ComboType.SpecialSwap, destructions[0].combosToDestroy[0].type);
			Assert.Contains(SlotValueType.Cross, destructions[0].specialsDestroyed);
			Assert.True(destructions[0].positionsToDestroy.Count >= 13);
			Assert.Equal(1, logic.gameRecorder.matchStats[0].mergesCount["Cross"]);
		}

		[Fact]
		public void FireworksFlyToTilesNotAlreadyDestroyed()
		{
			Start();
			SetBoard("RR.", "..R");
			logic.Board[0, 0] = logic.Board[0, 0].ToSpecial(SlotValueType.Fireworks);
			Current.swapped(new Point(2, 1), new Point(2, 0));

			ComboModel fireworks = destructions[0].combosToDestroy.Single(combo => combo.fireworksPositions != null);
			Assert.Equal(12, fireworks.fireworksPositions.Count);
			Assert.DoesNotContain(fireworks.fireworksPositions, p => p.y == 0 && p.x < 3);
		}

		[Fact]
		public void DoubleScorePassiveDoublesTheNextMove()
		{
			Start(ability: SpecialAbilityType.DoubleScore);
			Current.Energy = Current.EnergyToAbility;
			Current.abilityActivated();
			Assert.Contains("passive", events);
			Assert.Equal(SpecialAbilityType.DoubleScore, logic.passiveAbility);
			SetBoard("RR.", "..R");
			Current.swapped(new Point(2, 1), new Point(2, 0));

			Assert.Equal(6, destructions[0].score);
			Assert.Equal(SpecialAbilityType.None, logic.passiveAbility);
			Assert.Equal(1, players[0].Model.specialAbilityUsed);
		}

		[Fact]
		public void AnySwapValidAcceptsASwapWithoutMatch()
		{
			Start(rules: r => r.anySwapValid = true);
			SetBoard(".", ".", ".", ".", ".", ".", "RR.R");
			SlotModel a = logic.Board[0, 0];
			Current.swapped(new Point(0, 0), new Point(1, 0));

			Assert.Contains("valid", events);
			Assert.Equal(a, logic.Board[1, 0]);
			Assert.Equal(1, logic.Moves);
		}

		[Fact]
		public void ABoardWithoutPossibleMovesIsShuffled()
		{
			Start(rules: r => r.anySwapValid = true);
			SetBoard();
			Current.swapped(new Point(0, 0), new Point(1, 0));

			Assert.Contains("shuffle", events);
			Assert.NotEmpty(BoardAnalyzer.GetPossibleMoves(logic.Board));
			Assert.Empty(BoardAnalyzer.GetAllCombos(logic));
		}

		[Fact]
		public void WinByRoundsCountsRoundsNotScore()
		{
			Start(rules: r => { r.winByRounds = true; r.turnsPerGame = 4; });
			PlayToEnd();

			Assert.True(gameEnded);
			Assert.True(players[0].RoundsWon + players[1].RoundsWon >= 2);
			Assert.Equal(players[0].RoundsWon > players[1].RoundsWon ? GameState.Player1Win : GameState.Player2Win, logic.CurrentGameState);
		}

		[Fact]
		public void TwoIdleTurnsLoseTheGame()
		{
			Start(rules: r => r.isTimer = false);
			logic.TimeUp();
			logic.TimeUp();
			Assert.False(gameEnded);
			logic.TimeUp();

			Assert.True(gameEnded);
			Assert.Equal(GameState.Player2TechnicalWin, logic.CurrentGameState);
		}

		[Fact]
		public void ConcedeEndsTheGame()
		{
			Start();
			logic.SetTechnicalWin(1, true);

			Assert.True(gameEnded);
			Assert.Equal(GameState.Player2ConcedeWin, logic.CurrentGameState);
		}

		[Fact]
		public void ShuffleOfABoardThatAlwaysMatchesStops()
		{
			Start();
			SetBoard("BBBBBBB", "BBBBBBB", "BBBBBBB", "BBBBBBB", "BBBBBBB", "BBBBBBB", "BBBBBBB");
			Assert.True(Task.Run(() => logic.ShuffleBoard()).Wait(TimeSpan.FromSeconds(10)));
		}

		[Fact]
		public void GameLogWritesEachShuffleOnce()
		{
			var log = new List<string>();
			GameDebugger.onLog = log.Add;
			try
			{
				Start(rules: r => r.reshuffleEveryTurn = true, beforeStart: l => new GameLog(l));
				Assert.Equal(events.Count(e => e == "shuffle"), log.Count(line => line.EndsWith("OnNoMoreMoves")));
			}
			finally
			{
				GameDebugger.onLog = null;
			}
		}

		[Fact]
		public void BrokenInputsFailLoudly()
		{
			GameLogic.Init(Config.logic);
			Assert.Equal("Trying to update a non existing board", Assert.Throws<Exception>(() => new GameLogic(1).UpdateBoard(null, null)).Message);
			Assert.Throws<Exception>(() => Config.logic.boardAbilities.GetConfig(BoardAbilityType.None));
			Assert.Throws<Exception>(() => SpecialAbility.GetConfigModel(SpecialAbilityType.TransformSwap));
		}
	}
}
