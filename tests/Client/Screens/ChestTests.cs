using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using view.chests;
using Xunit;

namespace Tests.Client.Screens
{
	public class ChestTests : ScreensTestBase
	{
		[Fact]
		public void OpenedChestDealsItsPrizesFaceUpIntoTheSlots()
		{
			GameObject view = PlayerLoop.Placeholder("ChestOpenView");
			var slots = new List<CardSlot>();
			for (int i = 0; i < 3; i++)
			{
				var slot = view.transform.Find("OpeningSequence/Slot" + i).gameObject.AddComponent<CardSlot>();
				slot.slotIndex = i;
				slots.Add(slot);
			}
			var opening = view.transform.Find("OpeningSequence").gameObject.AddComponent<ChestOpeningSequence>();
			var chest = new ChestModel
			{
				id = "chest1",
				type = ChestTier.SmallBronze,
				prizes = new List<PrizeData>
				{
					new PrizeData { prizeType = PrizeType.Booster, boosterType = SpecialAbilityType.Magic, rarityTier = RarityTier.Silver },
					new PrizeData { prizeType = PrizeType.Currency, coinAmount = 150, rarityTier = RarityTier.Bronze },
					new PrizeData { prizeType = PrizeType.Booster, boosterType = SpecialAbilityType.DoubleScore, rarityTier = RarityTier.Gold },
				}
			};

			bool entered = false, opened = false;
			opening.Init(chest).OnComplete(() => entered = true);
			Assert.True(PlayerLoop.RunUntil(() => entered, 300));
			opening.Play().OnComplete(() => opened = true);
			Assert.True(PlayerLoop.RunUntil(() => opened, 1000));

			var cards = slots.Select(s => s.GetComponentsInChildren<ChestCard>(true).Single()).ToList();
			Assert.Equal(new[] { SpecialAbilityType.Magic, SpecialAbilityType.None, SpecialAbilityType.DoubleScore }, cards.Select(c => c.info.abilityType));
			Assert.Equal(150, cards[1].info.coinsAmount);
			Assert.Equal(CardColor.Silver, cards[0].info.cardColor);
			Assert.All(cards, c => Assert.True(c.transform.Find("RotateContainer/Front").gameObject.activeSelf));
			Assert.Same(slots[1], opening.GetCoinCardSlot());
		}

		[Fact]
		public void ClaimedChestIsOpenedFromTheServersAnswer()
		{
			Prefab<ChestOpenView>(services.AppPlace.PopupChestOpen);
			BootToHome();
			ChestOpenView view = ChestOpenView.ClaimChest(null, ChestTier.SmallBronze);
			Assert.True(RunUntil(() => ChestOpenView.lastChestResponse != string.Empty, 600));
			Assert.Contains("chestData", ChestOpenView.lastChestResponse);
			Assert.Equal(services.AppPlace.PopupChestOpen, controls.AppManager.Flow.CurrentPlace);
			Assert.NotNull(view);
		}
	}
}
