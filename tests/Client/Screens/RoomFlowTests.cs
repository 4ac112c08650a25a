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
			foreach (PendingServerMessage message in Server.Game.Users.Single().pendingServerMessages.ToList())
			{
				Server.Game.Handle("user/delete_pending_server_message", new Dictionary<string, string>(Me) { ["messageId"] = message.id });
			}
			BootToHome();
		}

		static void Click(Transform button)
		{
			button.GetComponent<Button>().onClick.Invoke();
		}

		[Fact]
		public void ATournamentRoundIsPlayedAgainstItsBotAndTheBracketShowsTheResult()
		{
			BootPastOnboarding();
			TournamentStateModel state = null;
			PhotonNetworkManager.onTournamentEvent += (type, tournament) => state = tournament;
			Transform events = AppManager.Flow.GoToPlace(AppPlace.Events).transform;
			Assert.True(RunUntil(() => PhotonNetworkManager.Instance.CurrentLobby == ExitGames.Client.Photon.LoadBalancing.TypedLobby.TournamentsLobby, 600));
			Click(events.GetComponentInChildren<view.tournaments.TournamentEntranceItem>().transform.Find("Button"));
			Click(AppManager.Flow.Popup.GetComponentsInChildren<BoosterSelectCard>().First(c => c.abilityType == SpecialAbilityType.Magic).actionButton.transform);

			// enrolled with the bots, the round starts: the user's match is a game against its bot
			Assert.True(RunUntil(() => AppManager.Instance.activeGame?.game?.Logic != null, 3000), "no round's game");
			Assert.Equal(MatchType.Tournament, AppManager.Instance.activeGame.gameData.MatchType);
			string userId = MainUser.Instance.GetUserState().userId;
			TournamentMatchModel match = state.Matches.Single(m => m.UserIds.Contains(userId));
			Assert.Equal(8, state.Players.Count);

			// the user concedes; back in the tournament the bracket shows the round's results
			Assert.True(RunUntil(() => AppManager.Instance.activeGame.game.State == GameClientState.WaitingPlayerInput, 3000), "no user's turn");
			Click(GameBuilder.SettingsPopup.transform.Find("Settings/ButtonLeave"));
			Click(GameBuilder.SettingsPopup.transform.Find("ExitConfirmation/ButtonYES"));
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.PopupMatchEnd, 1200), "no match-end popup");
			Click(AppManager.Flow.Popup.transform.Find("ButtonCancel"));
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Events && state.Matches.Count(m => m.IsLeaf && m.Status == TournamentMatchStatus.Finished) == 4, 1200), "no round's results");
			Assert.NotEqual(userId, state.Matches.Single(m => m.Id == match.Id).WinnerUserId);
		}
	}
}
