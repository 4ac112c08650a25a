using System;
using System.Linq;
using Match3Engine;
using Match3Engine.AI;
using Match3Engine.Data;
using Xunit;

namespace Tests.Engine
{
	public class AIAnalyzerTests : EngineTestBase
	{
		/// <summary>Bots play the started match to its end, each action through the player's input delegates.</summary>
		AIAnalyzer[] PlayBots(AnalyzerType blue, AnalyzerType red, float redLevel = 1f, int redBadPlay = 0)
		{
			AIAnalyzer.Init(Config.ai);
			var bots = new[] { new AIAnalyzer(players[0], 1f, logic, blue), new AIAnalyzer(players[1], redLevel, logic, red) };
			bots[1].SetBadPlay(redBadPlay);
			while (!gameEnded)
			{
				PlayerActionModel action = bots[Current.Index].CalculateNextMove(true);
				if (action.type == PlayerActionType.Swap)
					Current.swapped(action.a, action.b);
				else if (action.type == PlayerActionType.AbilityActivate)
					Current.abilityActivated();
				else
					Current.clicked(action.a);
			}
			return bots;
		}

		[Fact]
		public void BotsPlayAWholeMatchToAWinner()
		{
			Start(seed: 3, ability: SpecialAbilityType.Magic);
			PlayBots(AnalyzerType.Advanced, AnalyzerType.MCTS);

			Assert.Contains(logic.CurrentGameState, new[] { GameState.Player1Win, GameState.Player2Win });
			Assert.DoesNotContain("invalid", events);
			Assert.Contains(logic.actionList, action => action.type == PlayerActionType.AbilityUse);
			Assert.True(players[0].Score + players[1].Score > 0);
		}

		[Fact]
		public void EveryAnalyzerTypePicksAValidMove()
		{
			Start(seed: 11);
			foreach (AnalyzerType type in Enum.GetValues(typeof(AnalyzerType)))
			{
				PlayerActionModel move = new AIAnalyzer(Current, 1f, logic, type).CalculateNextMove(false);

				Assert.Equal(PlayerActionType.Swap, move.type);
				Assert.True(BoardAnalyzer.IsValidMove(logic.Board, move.a, move.b), type.ToString());
			}
		}

		[Fact]
		public void ChargedAbilityIsActivatedUnlessHintingOrPlayingBadly()
		{
			Start(seed: 5, ability: SpecialAbilityType.DoubleScore);
			Current.Energy = Current.EnergyToAbility;
			var analyzer = new AIAnalyzer(Current, 1f, logic, AnalyzerType.Control);

			Assert.Equal(PlayerActionType.AbilityActivate, analyzer.CalculateNextMove(true).type);
			Current.abilityActivated();
			// the passive in play waits for the swap it doubles
			Assert.Equal(PlayerActionType.Swap, analyzer.CalculateNextMove(true).type);
			Assert.Equal(PlayerActionType.Swap, analyzer.CalculateNextMove(false).type);
			analyzer.SetBadPlay(1);
			Assert.Equal(PlayerActionType.Swap, analyzer.CalculateNextMove(true).type);
		}

		[Fact]
		public void SameSeedPlaysTheSameGame()
		{
			string[] games = Enumerable.Range(0, 2).Select(i =>
			{
				var test = new AIAnalyzerTests();
				test.Start(seed: 8);
				test.PlayBots(AnalyzerType.MCTS, AnalyzerType.Null, 0.5f);
				return string.Join(";", test.logic.actionList);
			}).ToArray();

			Assert.Equal(games[0], games[1]);
		}

		[Fact]
		public void StrongBotOutscoresBadPlay()
		{
			int strong = 0, bad = 0;
			for (int seed = 1; seed <= 4; seed++)
			{
				var test = new AIAnalyzerTests();
				test.Start(seed: seed);
				test.PlayBots(AnalyzerType.Advanced, AnalyzerType.Advanced, 1f, 2);
				strong += test.players[0].Score;
				bad += test.players[1].Score;
			}

			// picking among the two worst moves scores well under half of what the best moves score
			Assert.True(strong > 2 * bad, strong + " vs " + bad);
		}
	}
}
