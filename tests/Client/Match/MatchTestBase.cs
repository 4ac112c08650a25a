using System.Collections.Generic;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using Tests.Client.Screens;

namespace Tests.Client.Match
{
	/// <summary>
	/// The screens' test world (the host's prefab content, the meta-server stand-in) with the user past the onboarding
	/// at Home. A match starts as the app starts it.
	/// </summary>
	public abstract class MatchTestBase : ScreensTestBase
	{
		protected const int BoardSize = 7;

		protected MatchTestBase()
		{
			BootToHome();
			MainUser.Instance.practiceState = new UserState { userId = "bot", userName = "Bot", skinId = "koala-80s" };
		}

		protected static ArenaItemConfig Arena(int turns, int secondsPerTurn)
		{
			return new ArenaItemConfig
			{
				id = "classic",
				name = "Classic",
				matchRules = new MatchRulesModel { id = "classic", turnsPerGame = turns, timePerTurn = secondsPerTurn }
			};
		}

		// A match of the local user (left) against the bot (right)
		protected static Match3GameData BotMatch(ArenaItemConfig arena, int seed)
		{
			var data = new Match3GameData { MatchType = Match3Engine.Data.MatchType.Training, Seed = seed, ShowSettings = arena };
			data.AddPlayer(MainUser.Instance.GetUserState(), SpecialAbilityType.Magic, new Dictionary<BoardAbilityType, int>());
			data.AddPlayer(MainUser.Instance.practiceState, SpecialAbilityType.Magic, new Dictionary<BoardAbilityType, int>());
			return data;
		}

		// Starts the match as the app does and runs it through its opening until the game is under way
		protected static GameClientSide BuildMatch(Match3GameData data)
		{
			AppManager.Instance.StartGame(data);
			Xunit.Assert.True(RunUntil(() => AppManager.Instance.activeGame?.game?.State > GameClientState.Init, 1200), "match did not start");
			return AppManager.Instance.activeGame.game;
		}
	}
}
