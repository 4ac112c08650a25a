using System.Linq;
using controls;
using Match3Engine.Data;
using network;
using services;
using ui;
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
			Assert.Equal("CandyWorldBoard", photon.CurrentRoom.CustomProperties["mode"]);
			Assert.Equal((int)SpecialAbilityType.Hammer, photon.LocalPlayer.CustomProperties["ability"]);
		}
	}
}
