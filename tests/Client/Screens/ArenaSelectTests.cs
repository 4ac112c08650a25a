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
using Xunit;

namespace Tests.Client.Screens
{
	public class ArenaSelectTests : ScreensTestBase
	{
		[Fact]
		public void PlayFromHomeAgainstTheGameServersBotToTheEnd()
		{
			UserState user = Server.Game.Users.Single();
			PhotonNetworkManager photon = RequestMatch();
			// nobody joins: after the arena's search time the game server seats its bot and the game starts
			Assert.True(RunUntil(() => AppManager.Instance.activeGame?.game?.Logic != null, 1200), "no game against the bot");
			GameClientSide game = AppManager.Instance.activeGame.game;
			Assert.Equal(2, photon.CurrentRoom.PlayerCount);
			Assert.Contains(Configurations.general.skins, skin => skin.name == game.RemotePlayer.Name);

			// the user swaps the first possible move on the board; the bot's moves come as the remote player's
			int botMoves = 0;
			PhotonNetworkManager.onBundle += bundle => botMoves++;
			Assert.True(PlayerLoop.RunUntil(() =>
			{
				SwapOnTheUsersTurn(game);
				return AppManager.Flow.CurrentPlace == AppPlace.PopupMatchEnd;
			}, 30000), "the match did not end");
			Assert.True(botMoves >= 5);

			// the result on the server (the first studio's trophies won or lost, the coins of a win, the game counted) and in the client
			bool won = game.LocalPlayer.Score > game.RemotePlayer.Score;
			Assert.Equal(won ? 150 : 100, user.trophies);
			Assert.Equal(won ? 600 : 580, user.coinBalance);
			Assert.Equal(user.trophies, MainUser.Instance.GetUserState().trophies);
			Assert.Equal(user.coinBalance, MainUser.Instance.GetUserState().coinBalance);
			Assert.Equal(1, MainUser.TotalGamesPlayed);

			// closing the popup returns home, where the top bar shows the new coins
			AppManager.Flow.Popup.transform.Find("ButtonCancel").GetComponent<Button>().onClick.Invoke();
			TMPro.TMP_Text coins = Object.FindObjectOfType<services.flow.TopUIBar>().transform.Find("Coins/Text").GetComponent<TMPro.TMP_Text>();
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Home && coins.text == user.coinBalance.ToString(), 600), "not home with the coins: " + coins.text);
		}

		// A loss under 100 trophies drops the user into the academy, whose gauge counts to the first studio's trophies and
		// moves with a win there; a win to 100 climbs back out without unlocking that studio again.
		[Fact]
		public void LeavingTheMatchAgainstTheBotLosesItOnTheServer()
		{
			UserState user = Server.Game.Users.Single();
			RequestMatch();
			user.trophies = 60;
			Assert.True(RunUntil(() => AppManager.Instance.activeGame?.game?.State == GameClientState.WaitingPlayerInput, 1500), "no local turn");
			Transform settings = view.GameBuilder.SettingsPopup.transform;
			settings.Find("Settings/ButtonLeave").GetComponent<Button>().onClick.Invoke();
			settings.Find("ExitConfirmation/ButtonYES").GetComponent<Button>().onClick.Invoke();

			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.PopupMatchEnd, 1200), "no match end");
			Assert.Equal("TECHNICAL LOSS", AppManager.Flow.Popup.transform.Find("ResultContainer/TextLose").GetComponent<TMPro.TMP_Text>().text);
			Assert.Equal(40, user.trophies);
			Assert.Equal(40, MainUser.Instance.GetUserState().trophies);
			AppManager.Flow.Popup.transform.Find("ButtonCancel").GetComponent<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Home, 600), "not home");
			ArenaSelectView home = Object.FindObjectOfType<ArenaSelectView>();
			TMPro.TMP_Text gauge = home.onboardingProgress.transform.Find("Gauge/Text").GetComponent<TMPro.TMP_Text>();
			Assert.Equal("40/100", gauge.text);

			// the match-end popup hands a won match's result home
			Server.Game.Handle("game/match_end", new Dictionary<string, string>(Me) { ["matchType"] = "Pve", ["won"] = "true", ["stars"] = "0" });
			MetaGameServerManager.Instance.RefreshUserState();
			Assert.True(RunUntil(() => MainUser.Instance.GetUserState().trophies == 70, 600), "no new state");
			home.ReturnFromGame(new models.MatchEndModel { didUserWon = true, gameResultModel = new GameResultModel { trophiesEarned = 30 } }, Vector3.zero, new List<Vector3>(), new List<Vector3>());
			Assert.True(RunUntil(() => gauge.text == "70/100", 600), "gauge " + gauge.text);

			Server.Game.Handle("game/match_end", new Dictionary<string, string>(Me) { ["matchType"] = "Pve", ["won"] = "true", ["stars"] = "0" });
			Assert.Equal(1, user.currentArenaIndex);
			Assert.Empty(user.pendingServerMessages);
		}

		// leaving during the match's opening, before the game server's game is ready, gives the match up all the same
		[Fact]
		public void LeavingTheMatchDuringItsOpeningLosesIt()
		{
			UserState user = Server.Game.Users.Single();
			RequestMatch();
			Assert.True(RunUntil(() => AppManager.Instance.activeGame?.game != null, 1200), "no game");
			Assert.Equal(GameClientState.Init, AppManager.Instance.activeGame.game.State);
			view.GameBuilder.SettingsPopup.LeaveGame();

			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.PopupMatchEnd, 1200), "no match end");
			Assert.Equal("TECHNICAL LOSS", AppManager.Flow.Popup.transform.Find("ResultContainer/TextLose").GetComponent<TMPro.TMP_Text>().text);
			Assert.Equal(100, user.trophies);
		}

		[Fact]
		public void TheGameThatCompletesTheGamesToUnlockTheStarPrizeShowsItsStars()
		{
			UserState user = Server.Game.Users.Single();
			RequestMatch();
			Transform chest = Object.FindObjectOfType<ArenaSelectView>().starChestContainer.transform;
			Assert.False(chest.Find("Gauge").gameObject.activeSelf);
			user.stats.gamesLost = Configurations.general.gamesToUnlockFreeChest - 1;
			Assert.True(RunUntil(() => AppManager.Instance.activeGame?.game?.State == GameClientState.WaitingPlayerInput, 1500), "no local turn");
			view.GameBuilder.SettingsPopup.LeaveGame();
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.PopupMatchEnd, 1200), "no match end");
			AppManager.Flow.Popup.transform.Find("ButtonCancel").GetComponent<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Home, 600), "not home");
			Assert.True(chest.Find("Gauge").gameObject.activeSelf);
			Assert.Equal("0/" + user.progressChestTarget, chest.Find("Gauge/TextCount").GetComponent<TMPro.TMP_Text>().text);
		}

		[Fact]
		public void CancelingTheWaitReturnsHomeAndNoBotComes()
		{
			PhotonNetworkManager photon = RequestMatch();
			Assert.Equal("classic", photon.CurrentRoom.CustomProperties["mode"]);
			Assert.Equal((int)SpecialAbilityType.Magic, photon.LocalPlayer.CustomProperties["ability"]);
			MenuItem popup = AppManager.Flow.Popup;
			var moves = new List<string>();
			AppManager.Flow.PlaceChanged += (to, from) => moves.Add(from + ">" + to);

			popup.transform.Find("ButtonClose").GetComponent<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => popup == null && photon.InLobby, 600), "matchmaking not canceled");
			// past the search time: no room, no game
			Assert.False(RunUntil(() => photon.InRoom || moves.Count > 1, 700));
			Assert.Equal(new[] { "PopupMatchMaking>Home" }, moves);
			Assert.Null(AppManager.Flow.Popup);
		}

		[Fact]
		public void LastOnboardingWinUnlocksTheFirstStudioAtHome()
		{
			UserState user = Server.Game.Users.Single();
			user.onboardingPhase = 3;
			user.trophies = 90;
			Server.Game.Handle("user/finish_onboarding_phase", new Dictionary<string, string>(Me));
			Assert.Equal(1, user.maxArenaIndex);
			BootToHome();
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.PopupMultiplayerUnlocked, 600));
			// the shown message is deleted on the server; the name prompt waits for the next visit home
			Assert.True(RunUntil(() => user.pendingServerMessages.Count == 1, 600));
			Assert.IsType<Match3Engine.Models.PendingShowEnterYourNameMessage>(user.pendingServerMessages.Single());
		}

		// Past the onboarding (its wins on the server, the studio's messages seen) the user boots to home in the first
		// studio, presses play, plays the first bronze booster (a new user's charge) and runs until the client waits in
		// its matchmaking room.
		private PhotonNetworkManager RequestMatch()
		{
			for (int i = 0; i < 4; i++)
			{
				Server.Game.Handle("user/finish_onboarding_phase", new Dictionary<string, string>(Me));
			}
			foreach (PendingServerMessage message in Server.Game.Users.Single().pendingServerMessages.ToList())
			{
				Server.Game.Handle("user/delete_pending_server_message", new Dictionary<string, string>(Me) { ["messageId"] = message.id });
			}
			BootToHome();

			Object.FindObjectOfType<ArenaSelectView>().transform.Find("ButtonPlay").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(AppPlace.PopupBoosterSelect, AppManager.Flow.CurrentPlace);
			var card = AppManager.Flow.Popup.GetComponentsInChildren<BoosterSelectCard>().First(c => c.abilityType == SpecialAbilityType.Magic);
			card.actionButton.onClick.Invoke();

			PhotonNetworkManager photon = PhotonNetworkManager.Instance;
			Assert.True(RunUntil(() => photon.InRoom, 600), "no matchmaking room");
			Assert.Equal(AppPlace.PopupMatchMaking, AppManager.Flow.CurrentPlace);
			return photon;
		}
	}
}
