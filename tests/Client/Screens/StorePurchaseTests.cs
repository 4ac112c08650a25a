using System.Linq;
using controls;
using GalreTro;
using Match3Engine.Models;
using network;
using services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Client.Screens
{
	public class StorePurchaseTests : ScreensTestBase
	{
		[Fact]
		public void CoinPackPurchaseEndsInTheUnpaidBranch()
		{
			controls.Configurations.general.store = new StoreGeneralData
			{
				coins = new[] { new StoreItemData { id = "coins_small", androidId = "com.game.coins_small", iosId = "com.game.coins_small", value = 500 } },
				specialOffers = new StoreItemData[0],
				spinPacks = new StoreItemData[0]
			};
			PurchaseHandler.Create();
			Assert.True(PlayerLoop.RunUntil(() => PurchaseHandler.Instance.isInitialized, 10));

			bool paid = false;
			string failedProduct = null;
			MetaGameNetworkResponse failure = null;
			PurchaseHandler.Instance.Buy("coins_small", "offer_1", (id, r) => paid = true, (id, r) => { failedProduct = id; failure = r; });
			Assert.True(PurchaseManager.Instance.isInProcess);

			Assert.True(PlayerLoop.RunUntil(() => failure != null, 10));
			Assert.False(paid);
			Assert.Equal("coins_small", failedProduct);
			Assert.False(failure.isSuccessful);
			Assert.Equal("PaymentDeclined", failure.failureReason);
			Assert.False(PurchaseManager.Instance.isInProcess);
		}

		[Fact]
		public void PurchaseBeforeTheStoreIsReadyIsIgnored()
		{
			controls.Configurations.general.store = new StoreGeneralData { coins = new StoreItemData[0], specialOffers = new StoreItemData[0], spinPacks = new StoreItemData[0] };
			PurchaseHandler.Create();

			bool answered = false;
			PurchaseHandler.Instance.Buy("coins_small", null, (id, r) => answered = true, (id, r) => answered = true);
			PlayerLoop.RunFrames(5);

			Assert.False(answered);
			Assert.False(PurchaseManager.Instance.isInProcess);
		}

		[Fact]
		public void SpecialOfferBoughtForCoinsTakesItsPriceAndGivesItsItems()
		{
			BootToHome();
			var store = AppManager.Flow.GoToPlace(AppPlace.Store);
			PlayerLoop.RunFrames(30);
			var template = store.GetComponentInChildren<ui.screens.SpecialOfferDynamicTemplate>();
			SpecialOfferProductData product = template.offer.products.Single();
			int coins = MainUser.Instance.GetUserState().coinBalance;

			template.onClick.Invoke();

			Assert.True(RunUntil(() => MainUser.Instance.GetUserState().coinBalance == coins - template.offer.coinPrice, 300));
			Assert.Equal(product.amount, MainUser.Instance.GetUserState().abilityCharges[product.boosterType]);
			Assert.Empty(MainUser.Instance.CurrentStoreOffers);
		}

		[Fact]
		public void FacebookConnectFromTheStoreRecordsTheUsersFacebookId()
		{
			BootToHome();
			var store = AppManager.Flow.GoToPlace(AppPlace.Store);
			PlayerLoop.RunFrames(30);

			store.transform.Find("Scroll View/Viewport/Content/ButtonFB").GetComponent<Button>().onClick.Invoke();

			Assert.True(RunUntil(() => MainUser.IsFbConnected, 300));
			Assert.Equal(Facebook.Unity.FB.UserId, Server.Game.Users.Single().fbUserId);
			Facebook.Unity.FB.LogOut();
		}
	}
}