using System.Collections.Generic;
using System.Linq;
using controls;
using Match3Engine.Data;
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
		public void ArenaSelectSendsTheArenaAndPlayRequest()
		{
			PhotonNetworkManager photon = RequestMatch();
			Assert.Equal("CandyWorldBoard", photon.CurrentRoom.CustomProperties["mode"]);
			Assert.Equal((int)SpecialAbilityType.Hammer, photon.LocalPlayer.CustomProperties["ability"]);
		}

		[Fact]
		public void MatchRequestNobodyJoinsWaitsUntilCanceledBackToHome()
		{
			PhotonNetworkManager photon = RequestMatch();
			MenuItem popup = AppManager.Flow.Popup;
			var moves = new List<string>();
			AppManager.Flow.PlaceChanged += (to, from) => moves.Add(from + ">" + to);
			// nobody joins and this match has no timeout: the popup keeps waiting, the local player alone in the room
			Assert.False(RunUntil(() => moves.Count > 0 || !photon.InRoom, 1500));
			Assert.Equal(1, photon.CurrentRoom.PlayerCount);

			popup.transform.Find("ButtonClose").GetComponent<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => popup == null && photon.InLobby, 600), "matchmaking not canceled");
			Assert.Equal(new[] { "PopupMatchMaking>Home" }, moves);
			Assert.Null(AppManager.Flow.Popup);
			Assert.Null(photon.CurrentRoom);
		}

		[Fact]
		public void LastOnboardingWinUnlocksTheFirstStudioAtHome()
		{
			UserState user = Server.Game.Users.Single();
			user.onboardingPhase = 3;
			user.trophies = 90;
			Server.Game.Handle("user/finish_onboarding_phase", new Dictionary<string, string>(Me));
			BootToHome();
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.PopupMultiplayerUnlocked, 600));
			// the shown message is deleted on the server; the name prompt waits for the next visit home
			Assert.True(RunUntil(() => user.pendingServerMessages.Count == 1, 600));
			Assert.IsType<Match3Engine.Models.PendingShowEnterYourNameMessage>(user.pendingServerMessages.Single());
		}

		// Boots to home in the third arena with a hammer charge, presses play, picks the hammer and runs until
		// the client waits in its matchmaking room.
		private PhotonNetworkManager RequestMatch()
		{
			UserState user = Server.Game.Users.Single();
			user.trophies = 500;
			user.currentArenaIndex = 2; // CandyWorldBoard
			user.abilityCharges[SpecialAbilityType.Hammer] = 1;
			// the booster list's scroll view and the diamond offer button, as the popup's prefab holds them
			Transform prefab = Prefab(AppPlace.PopupBoosterSelect);
			prefab.Find("Content/TopMenu/DiamondOfferButton").gameObject.AddComponent<DiamondBoosterSpecialOfferButton>();
			var scroll = prefab.Find("Content/ScrollView").GetComponent<ScrollRect>();
			scroll.content = (RectTransform)scroll.transform.Find("Viewport/Content");
			BootToHome();

			Object.FindObjectOfType<ArenaSelectView>().transform.Find("ButtonPlay").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(AppPlace.PopupBoosterSelect, AppManager.Flow.CurrentPlace);
			// the second bronze card (the first, DIG, is chosen by default)
			var card = AppManager.Flow.Popup.GetComponentsInChildren<BoosterSelectCard>().Single(c => c.abilityType == SpecialAbilityType.Hammer);
			card.cardContainer.GetComponent<Button>().onClick.Invoke();
			card.actionButton.onClick.Invoke();

			PhotonNetworkManager photon = PhotonNetworkManager.Instance;
			Assert.True(RunUntil(() => photon.InRoom, 600), "no matchmaking room");
			Assert.Equal(AppPlace.PopupMatchMaking, AppManager.Flow.CurrentPlace);
			return photon;
		}
	}
}
