using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json.Linq;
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
		public void ClaimedChestOpensIntoTheServersPrizes()
		{
			// the popup's prefab: the opening sequence with its three card slots and the chest's sprite
			Transform prefabSequence = Prefab(services.AppPlace.PopupChestOpen).GetComponent<ChestOpenView>().transform.Find("OpeningSequence");
			prefabSequence.Find("Shadow").GetComponent<SpriteRenderer>();
			for (int i = 0; i < 3; i++)
			{
				prefabSequence.Find("Slot" + i).GetComponent<CardSlot>().slotIndex = i;
			}
			prefabSequence.GetComponent<ChestOpeningSequence>();
			BootToHome();

			ChestOpenView view = ChestOpenView.ClaimChest(null, ChestTier.SmallBronze);
			var open = view.transform.Find("Button").GetComponentInChildren<UnityEngine.UI.Button>();
			Assert.True(RunUntil(() => open.interactable, 600));
			open.onClick.Invoke();
			Assert.True(RunUntil(() => view.GetComponentsInChildren<ChestCard>(true).Length == 3, 1000));

			ChestModel chest = JObject.Parse(ChestOpenView.lastChestResponse)["chestData"].ToObject<ChestModel>();
			var cards = Enumerable.Range(0, 3).Select(i => view.transform.Find("OpeningSequence/Slot" + i).GetComponentInChildren<ChestCard>(true).info).ToList();
			Assert.Equal(chest.prizes.Select(p => p.boosterType), cards.Select(c => c.abilityType));
			Assert.Equal(chest.prizes[0].coinAmount, cards[0].coinsAmount);
			Assert.Same(view.transform.Find("OpeningSequence/Slot0").GetComponent<CardSlot>(), view.GetComponentInChildren<ChestOpeningSequence>().GetCoinCardSlot());
			Assert.Equal(Server.Game.Users.Single().coinBalance, controls.MainUser.Instance.GetUserState().coinBalance);
		}
	}
}
