using System.Collections.Generic;
using System.Linq;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using services;
using ui;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using view;
using Xunit;

namespace Tests.Client.Screens
{
	public class RoomFlowTests : ScreensTestBase
	{
		// Past the onboarding (its wins on the server, the studio's messages seen), booted to home.
		void BootPastOnboarding()
		{
			for (int i = 0; i < 4; i++)
			{
				Server.Game.Handle("user/finish_onboarding_phase", new Dictionary<string, string>(Me));
			}
			foreach (PendingServerMessage message in Server.Game.Users.First().pendingServerMessages.ToList())
			{
				Server.Game.Handle("user/delete_pending_server_message", new Dictionary<string, string>(Me) { ["messageId"] = message.id });
			}
			BootToHome();
		}

		static void Click(Transform button)
		{
			button.GetComponent<Button>().onClick.Invoke();
		}

		static GameClientSide Game => AppManager.Instance.activeGame?.game;

		// Home's play (or daily-mode) button, the user's free booster, and the wait for the bot: the game, at the user's turn.
		static GameClientSide PlayFromHome(string button)
		{
			Click(Object.FindObjectOfType<ArenaSelectView>().transform.Find(button));
			PickBooster();
			Assert.True(RunUntil(() => Game?.Logic != null && Game.State == GameClientState.WaitingPlayerInput, 3000), "no game against the bot");
			return Game;
		}

		static void PickBooster()
		{
			Click(AppManager.Flow.Popup.GetComponentsInChildren<BoosterSelectCard>().First(c => c.abilityType == SpecialAbilityType.Magic).actionButton.transform);
		}

		// The user leaves the game from its settings: the match-end popup.
		static void Concede()
		{
			Click(GameBuilder.SettingsPopup.transform.Find("Settings/ButtonLeave"));
			Click(GameBuilder.SettingsPopup.transform.Find("ExitConfirmation/ButtonYES"));
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.PopupMatchEnd, 1200), "no match-end popup");
		}

		[Fact]
		public void ATournamentRoundIsPlayedAgainstItsBotAndTheBracketShowsTheResult()
		{
			BootPastOnboarding();
			TournamentStateModel state = null;
			PhotonNetworkManager.onTournamentEvent += (type, tournament) => state = tournament;
			Transform events = AppManager.Flow.GoToPlace(AppPlace.Events).transform;
			Assert.True(RunUntil(() => PhotonNetworkManager.Instance.CurrentLobby == ExitGames.Client.Photon.LoadBalancing.TypedLobby.TournamentsLobby, 600));
			var item = events.GetComponentInChildren<view.tournaments.TournamentEntranceItem>();
			Click(item.transform.Find("Button"));
			PickBooster();

			// enrolled with the bots, the round starts: the user's match is a game against its bot
			Assert.True(RunUntil(() => AppManager.Instance.activeGame?.game?.Logic != null, 3000), "no round's game");
			Assert.Equal(MatchType.Tournament, AppManager.Instance.activeGame.gameData.MatchType);
			string userId = MainUser.Instance.GetUserState().userId;
			TournamentMatchModel match = state.Matches.Single(m => m.UserIds.Contains(userId));
			Assert.Equal(item.tournamentModel.size, state.Players.Count);

			// the user concedes; back in the tournament the bracket shows the round's results
			Assert.True(RunUntil(() => Game.State == GameClientState.WaitingPlayerInput, 3000), "no user's turn");
			Concede();
			Click(AppManager.Flow.Popup.transform.Find("ButtonCancel"));
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Events && state.Matches.Count(m => m.IsLeaf && m.Status == TournamentMatchStatus.Finished) == item.tournamentModel.size / 2, 1200), "no round's results");
			Assert.NotEqual(userId, state.Matches.Single(m => m.Id == match.Id).WinnerUserId);

			// out of it, the user leaves the tournament
			Click(Object.FindObjectOfType<TournamentTree>().transform.Find("RetireButton"));
			Click(AppManager.Flow.Popup.GetComponent<PopupConfirmation>().content.Find("Background/Buttons/YesButton"));
			Assert.Null(PhotonNetworkManager.Instance.TournamentID);
			Assert.True(RunUntil(() => PhotonNetworkManager.Instance.IsMaster, 600), "not back on the master");
		}

		[Fact]
		public void TheDailyModeIsPlayedOnTheDaysModesBoard()
		{
			BootPastOnboarding();
			GameClientSide game = PlayFromHome("ButtonPlayDailyMode");
			Assert.Equal(MatchType.DailyMode, game.RoomGameData.MatchType);
			string mode = Configurations.general.dailyModeSequence[ArenaSelectDailyModePlayButton.DaysSinceDailyModeStarted() % Configurations.general.dailyModeSequence.Count];
			Assert.Equal(Configurations.general.GetMatchRulesByGameModeId(mode).boardModelName, game.RoomGameData.ShowSettings.matchRules.boardModelName);
		}

		// The stats popup of a match's game-server bot: over the match, no challenge; from its leaderboard row, a challenge
		// that the bot accepts and plays to its end, back home, and no trophies change.
		[Fact]
		public void ABotsStatsChallengeItFromTheLeaderboardNotOverAMatch()
		{
			// home shows the leaderboards from their trophies on
			Server.Game.Users.Single().trophies = new GeneralModel().showLeaderboardsTrophyThreshold;
			BootPastOnboarding();
			string bot = PlayFromHome("ButtonPlay").RoomGameData.Players[1].UserState.userId;
			Click(GameUI.PlayerRight.Character.transform.Find("OpenStatsButton"));
			var stats = AppManager.Flow.Popup.GetComponent<ui.profile.PopupStats>();
			Assert.True(RunUntil(() => !stats.content.Find("Loading").gameObject.activeSelf, 600), "no bot's stats");
			Assert.False(stats.content.Find("ChallengeButton").gameObject.activeSelf);
			stats.buttonBack.onClick.Invoke();
			Concede();
			Click(AppManager.Flow.Popup.transform.Find("ButtonCancel"));
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Home, 600), "not home");

			Transform leaderboards = Object.FindObjectOfType<ArenaSelectView>().transform.Find("ButtonLeaderboards");
			Assert.True(leaderboards.gameObject.activeInHierarchy);
			Click(leaderboards);
			Transform rows = AppManager.Flow.Popup.GetComponentInChildren<LeaderboardScrollList>().ContainerTransform;
			Assert.True(RunUntil(() => rows.GetComponentsInChildren<LeaderboardUserItem>(true).Any(r => r.itemConfig?.userId == bot), 600), "no bot's row");
			Click(rows.GetComponentsInChildren<LeaderboardUserItem>(true).First(r => r.itemConfig.userId == bot).transform.Find("ShowStatsButton"));
			stats = AppManager.Flow.Popup.GetComponent<ui.profile.PopupStats>();
			Assert.True(RunUntil(() => !stats.content.Find("Loading").gameObject.activeSelf, 600), "no bot's stats");
			int trophies = MainUser.Instance.GetUserState().trophies;
			Click(stats.content.Find("ChallengeButton"));

			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.PopupBoosterSelect, 600), "challenge not accepted");
			PickBooster();
			Assert.True(RunUntil(() => Game?.Logic != null && Game.RoomGameData.MatchType == MatchType.Challenge, 3000), "no challenge game");
			Assert.Equal(bot, Game.RoomGameData.Players[1].UserState.userId);
			Assert.True(PlayerLoop.RunUntil(() =>
			{
				SwapOnTheUsersTurn(Game);
				return AppManager.Flow.CurrentPlace == AppPlace.PopupMatchEnd;
			}, 30000), "the challenge did not end");
			Click(AppManager.Flow.Popup.transform.Find("ButtonCancel"));
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Home, 600), "not home after the challenge");
			Assert.Equal(trophies, MainUser.Instance.GetUserState().trophies);
		}

		[Fact]
		public void ARematchAskedFromTheMatchEndIsAnsweredByTheBotWithANewGame()
		{
			BootPastOnboarding();
			GameClientSide first = PlayFromHome("ButtonPlay");
			Concede();
			Click(AppManager.Flow.Popup.transform.Find("RematchContainer/ButtonRematch"));
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.PopupBoosterSelect, 600), "no rematch answer");
			PickBooster();
			Assert.True(RunUntil(() => Game?.Logic != null && Game != first, 1200), "no rematch game");
			// the finished game's board and UI are gone: the section holds the new game's only
			Transform section = AppManager.Instance.activeGame.transform;
			Assert.Single(section.Cast<Transform>(), t => t.name == "GameUI(Clone)");
			Assert.Single(section.Cast<Transform>(), t => t.name == "GameBoard(Clone)");
			Assert.True(RunUntil(() => Game.State == GameClientState.WaitingPlayerInput, 3000), "no user's turn");
			Concede();
			Click(AppManager.Flow.Popup.transform.Find("ButtonCancel"));
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Home, 600), "not back at Home");
		}

		[Fact]
		public void BackFromTheBackgroundMidMatchTheClientRejoinsAndPlaysOn()
		{
			BootPastOnboarding();
			GameClientSide game = PlayFromHome("ButtonPlay");
			PhotonNetworkManager photon = PhotonNetworkManager.Instance;
			string room = photon.CurrentRoom.Name;
			bool reconnected = false;
			PhotonNetworkManager.onConnectedToMaster += (name, open) => reconnected = name == room;
			UnityPlayer.Player.Background(3);
			// reconnected to the master with the room to go back to, then in the room again with the same game
			Assert.True(RunUntil(() => reconnected && photon.InRoom, 1200), "not back in the room");
			Assert.Equal(room, photon.CurrentRoom.Name);
			Assert.Same(game, Game);
			Assert.True(game.Logic.IsActive);
		}

		[Fact]
		public void BackFromTheBackgroundInTheBotsTurnTheGameIsRebuiltAndPlaysOn()
		{
			BootPastOnboarding();
			GameClientSide game = PlayFromHome("ButtonPlay");
			// the user's moves, up to the bot's turn while its turn-switch animation plays
			Assert.True(PlayerLoop.RunUntil(() =>
			{
				SwapOnTheUsersTurn(game);
				return game.CurrentPlayer == game.RemotePlayer && game.State == GameClientState.StartTurnReady;
			}, 3000), "no bot's turn");
			var errors = new List<string>();
			Application.LogCallback collect = (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
			Application.logMessageReceived += collect;
			try
			{
				UnityPlayer.Player.Background(3);
				// not the user's turn: the client asks for the whole game and rebuilds it; the old game's animations end with it
				Assert.True(RunUntil(() => Game != null && Game != game && Game.State == GameClientState.WaitingPlayerInput, 1200), "no rebuilt game");
				PlayerLoop.RunFrames(300);
				Assert.Empty(errors);
				Assert.True(Game.Logic.IsActive);
			}
			finally
			{
				Application.logMessageReceived -= collect;
			}
		}
	}
}
