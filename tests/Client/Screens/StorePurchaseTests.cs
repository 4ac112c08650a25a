using System.Collections.Generic;
using System.Linq;
using controls;
using GalreTro;
using Match3Engine.Models;
using network;
using services;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests.Client.Screens
{
	public class StorePurchaseTests : ScreensTestBase
	{
		[Fact]
		public void CoinPackIsDeclinedUnpaidAndAPaidOneCreditsItsCoins()
		{
			var log = new List<string>();
			Application.LogCallback collect = (message, stack, type) => log.Add(message);
			Application.logMessageReceived += collect;
			try
			{
				BootToHome();
				Assert.True(RunUntil(() => PurchaseHandler.Instance.isInitialized, 600));
				Transform store = AppManager.Flow.GoToPlace(AppPlace.Store).transform;
				PlayerLoop.RunFrames(30);
				Button pack = store.Find("Scroll View/Viewport/Content/Coins/CoinPack0").GetComponent<Button>();
				int coins = Server.Game.Users.Single().coinBalance;

				// the billing stand-in declines what the player did not pay
				pack.onClick.Invoke();
				Assert.True(PurchaseManager.Instance.isInProcess);
				Assert.False(AppManager.Flow.topBar.AutoUpdateCoins);
				Assert.True(RunUntil(() => AppManager.Flow.topBar.AutoUpdateCoins, 60));
				Assert.False(PurchaseManager.Instance.isInProcess);
				Assert.Contains("Purchaser: purchase of com.match3duel.coins_small failed: PaymentDeclined", log);

				// a paid one: its receipt goes to the server, which credits the pack's coins, and the store confirms it
				pack.onClick.Invoke();
				UnityPurchasing.DeliverTestPurchase("com.match3duel.coins_small");
				Assert.False(PurchaseManager.Instance.isInProcess);
				int value = Configurations.general.store.coins[0].value;
				Assert.True(RunUntil(() => MainUser.Instance.GetUserState().coinBalance == coins + value, 600));
				Assert.Equal(coins + value, Server.Game.Users.Single().coinBalance);
				Assert.Contains("Store: purchase of com.match3duel.coins_small confirmed", log);
				Assert.True(RunUntil(() => log.Contains("StoreScreenView::OnPurchaseSuccess for com.match3duel.coins_small"), 60));
			}
			finally
			{
				Application.logMessageReceived -= collect;
			}
		}

		[Fact]
		public void SpecialOfferBoughtForCoinsAfterAChestIsOpenedTakesItsPriceGivesItsItemsAndShowsTheNewBalance()
		{
			BootToHome();
			var store = AppManager.Flow.GoToPlace(AppPlace.Store);
			PlayerLoop.RunFrames(30);
			// a chest opened and closed back to the store, its coins flown to the top bar
			view.chests.ChestOpenView chest = view.chests.ChestOpenView.ClaimChest(null, Match3Engine.Data.ChestTier.SmallBronze);
			Button open = chest.transform.Find("Button").GetComponent<Button>(), exit = chest.transform.Find("Backdrop").GetComponent<Button>();
			Assert.True(RunUntil(() => open.interactable, 600));
			open.onClick.Invoke();
			Assert.True(RunUntil(() => exit.interactable, 1000));
			exit.onClick.Invoke();
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Store, 600));
			PlayerLoop.RunFrames(200);
			var template = store.GetComponentInChildren<ui.screens.SpecialOfferDynamicTemplate>();
			SpecialOfferProductData product = template.offer.products.Single();
			int coins = MainUser.Instance.GetUserState().coinBalance;

			template.onClick.Invoke();

			Assert.True(RunUntil(() => MainUser.Instance.GetUserState().coinBalance == coins - template.offer.coinPrice, 300));
			Assert.Equal(product.amount, MainUser.Instance.GetUserState().abilityCharges[product.boosterType]);
			Assert.Empty(MainUser.Instance.CurrentStoreOffers);
			TMPro.TMP_Text bar = AppManager.Flow.topBar.transform.Find("Coins/Text").GetComponent<TMPro.TMP_Text>();
			Assert.True(RunUntil(() => bar.text == (coins - template.offer.coinPrice).ToString(), 300), "the top bar shows " + bar.text);
		}

		[Fact]
		public void FacebookConnectFromTheStoreRecordsTheUsersFacebookIdAndPaysTheReward()
		{
			BootToHome();
			var store = AppManager.Flow.GoToPlace(AppPlace.Store);
			PlayerLoop.RunFrames(30);
			int coins = MainUser.Instance.GetUserState().coinBalance;

			store.transform.Find("Scroll View/Viewport/Content/ButtonFB").GetComponent<Button>().onClick.Invoke();

			Assert.True(RunUntil(() => MainUser.IsFbConnected, 300));
			Assert.Equal(Facebook.Unity.FB.UserId, Server.Game.Users.Single().fbUserId);
			Assert.True(RunUntil(() => MainUser.Instance.GetUserState().coinBalance > coins, 60), "no connect reward");
			Assert.Equal(coins + Configurations.general.fbConnectCoinReward, MainUser.Instance.GetUserState().coinBalance);
			Facebook.Unity.FB.LogOut();
		}
	}
}