using System.Linq;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json.Linq;
using services;
using UnityEngine;
using UnityEngine.UI;
using view.chests;
using Xunit;

namespace Tests.Client.Screens
{
	public class ChestTests : ScreensTestBase
	{
		[Fact]
		public void ClaimedChestDealsTheServersPrizesFaceUpIntoTheSlots()
		{
			BootToHome();

			ChestOpenView view = ChestOpenView.ClaimChest(null, ChestTier.SmallBronze);
			var open = view.transform.Find("Button").GetComponentInChildren<Button>();
			Assert.True(RunUntil(() => open.interactable, 600));
			open.onClick.Invoke();
			Assert.True(RunUntil(() => view.GetComponentsInChildren<ChestCard>(true).Length == 3, 1000));
			PlayerLoop.RunFrames(200);

			ChestModel chest = JObject.Parse(ChestOpenView.lastChestResponse)["chestData"].ToObject<ChestModel>();
			var cards = Enumerable.Range(0, 3).Select(i => view.transform.Find("OpeningSequence/Slot" + i).GetComponentInChildren<ChestCard>(true)).ToList();
			Assert.Equal(chest.prizes.Select(p => p.boosterType), cards.Select(c => c.info.abilityType));
			Assert.Equal(chest.prizes[0].coinAmount, cards[0].info.coinsAmount);
			Assert.All(cards, c => Assert.True(c.transform.Find("RotateContainer/Front").gameObject.activeSelf));
			Assert.Same(view.transform.Find("OpeningSequence/Slot0").GetComponent<CardSlot>(), view.GetComponentInChildren<ChestOpeningSequence>().GetCoinCardSlot());
			Assert.Equal(Server.Game.Users.Single().coinBalance, MainUser.Instance.GetUserState().coinBalance);
		}

		[Fact]
		public void FullStarPrizeRafflesTheServersCardsAndPaysThePickedOne()
		{
			UserState user = Server.Game.Users.Single();
			user.currentProgressChestCounter = user.progressChestTarget;
			BootToHome();

			var home = (ui.ArenaSelectView)AppManager.Flow.Section;
			home.starChestContainer.GetComponent<Button>().onClick.Invoke();
			var raffle = (PopupCardRaffle)AppManager.Flow.Popup;
			var cards = raffle.GetComponentsInChildren<ChestCard>(true);
			Assert.Equal(user.progressChestPrizeItems.Select(p => p.boosterType).OrderBy(t => t), cards.Select(c => c.info.abilityType).OrderBy(t => t));
			var slots = cards.Select(c => c.GetComponentInParent<CardSlot>()).ToList();

			Assert.True(RunUntil(() => slots[0].GetComponentInChildren<Button>().interactable, 300));
			slots[0].GetComponentInChildren<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => raffle.claimButton.interactable, 300));
			raffle.claimButton.onClick.Invoke();
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Home, 600), "raffle not closed");

			Assert.Equal(0, user.currentProgressChestCounter);
			Assert.Equal(user.coinBalance, MainUser.Instance.GetUserState().coinBalance);
			Assert.Equal(user.abilityCharges, MainUser.Instance.GetUserState().abilityCharges);
		}
	}
}
