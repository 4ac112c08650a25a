using System.Collections.Generic;
using System.Linq;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Engine
{
	public class AnalysisAndRecordTests : EngineTestBase
	{
		[Fact]
		public void PossibleMovesAreTheSwapsThatMatch()
		{
			Start();
			List<PossibleMoveModel> moves = BoardAnalyzer.GetPossibleMoves(logic.Board, false);

			Assert.NotEmpty(moves);
			Assert.All(moves, move => Assert.True(BoardAnalyzer.IsValidMove(logic.Board, move.a, move.b)));
			Assert.All(moves, move => Assert.Equal(1, move.a.DistanceTo(move.b)));
			Assert.Equal(moves.Count, logic.currentPossibleMoves.Count);
			Point[] invalid = FindInvalidSwap();
			Assert.DoesNotContain(moves, move => move.a == invalid[0] && move.b == invalid[1]);
			Assert.All(BoardAnalyzer.GetPossibleSpecialMoves(logic.Board), move => Assert.Contains(move.outcomes, outcome => outcome.isHighRank));
			Assert.True(BoardAnalyzer.IsPartOfPossibleCombo(logic, moves[0].a) || BoardAnalyzer.IsPartOfPossibleCombo(logic, moves[0].b));
		}

		[Fact]
		public void ActionsRecorderAndStatisticsFollowTheMatch()
		{
			GameStatistics statistics = null;
			GameStatisticsModel collected = null;
			Start(beforeStart: l => { statistics = new GameStatistics(l); statistics.dataFinishedCollecting = m => collected = m; });
			PlayPossibleMove();
			Current.abilityActivated();

			Assert.Equal(new[] { PlayerActionType.Swap, PlayerActionType.AbilityActivate }, logic.actionList.Select(a => a.type));
			Assert.Equal(SpecialAbilityType.SmallBoom, logic.actionList[1].abilityType);
			Assert.Equal(logic.actionList, logic.GetLastPlayerActions());
			MatchPlayStats stats = logic.gameRecorder.matchStats[0];
			Assert.True(stats.matchesThrees + stats.matchesFours + stats.matchesFives + stats.matchesRShapes > 0);
			Assert.True(stats.colorsDestroyed.Values.Sum() > 0);
			Assert.Equal(1, stats.abilityUsed);

			PlayToEnd();
			Assert.NotNull(collected);
			Assert.Equal(logic.TurnsTotal, collected.turnsData.Count);
		}

		[Fact]
		public void SavedGameRebuildsAndPlaysOnIdentically()
		{
			Start(ability: SpecialAbilityType.Magic);
			PlayPossibleMove();
			Current.Energy = Current.EnergyToAbility;
			Current.abilityActivated();
			string json = JsonConvert.SerializeObject(logic.ToModel());
			Assert.Equal(GameData.GetGameStateString(logic), JsonConvert.DeserializeObject<GameModel>(json).engineStateHash);

			GameLogic original = logic;
			TestPlayer[] originalPlayers = players;
			GameModel model = JsonConvert.DeserializeObject<GameModel>(json);
			Start(ability: SpecialAbilityType.Magic);
			var restored = new List<PlayerControl> { new PlayerControl(model.playerOne), new PlayerControl(model.playerTwo) };
			logic.PreparePlayers(restored);
			logic.Rebuild(model)();
			Assert.Equal(GameData.GetGameStateString(original), GameData.GetGameStateString(logic));

			// the booster waits for its tile in both
			original.CurrentPlayer.clicked(new Point(3, 3));
			logic.CurrentPlayer.clicked(new Point(3, 3));
			Assert.Equal(GameData.GetGameStateString(original), GameData.GetGameStateString(logic));
		}

		[Fact]
		public void ChecksumsFollowCodeAndConfig()
		{
			LogicModel changed = JsonConvert.DeserializeObject<LogicModel>(JsonConvert.SerializeObject(Config.logic));
			string checksum = GameData.GetConfigChecksum(changed);
			Assert.Equal(GameData.GetConfigChecksum(Config.logic), checksum);
			changed.spawnEngine.preventMatchBaselineChance++;
			Assert.NotEqual(checksum, GameData.GetConfigChecksum(changed));
			Assert.Equal(24, GameData.GetCodeChecksum().Length);
		}

		[Fact]
		public void TimeUpEndsTheTurnOfTheTimedPlayer()
		{
			Start(rules: r => r.timePerTurn = 1, beforeStart: l => l.TimePerTurnModifierInSeconds = -0.95f);
			while (logic.RemainingTime > 0)
				System.Threading.Thread.Sleep(10);
			bool timeup = false;
			logic.onTimeup += () => timeup = true;

			logic.TimeUp();

			Assert.Same(players[1], Current);
			Assert.Equal(logic.TurnsTotal - 1, logic.Turns);
			Assert.Equal(new[] { "moveEnd", "turnEnd", "turnStart", "moveStart" }, events.Skip(events.Count - 4));
		}
	}
}
