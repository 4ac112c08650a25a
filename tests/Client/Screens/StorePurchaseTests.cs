using System.Collections.Generic;
using System.Linq;
using controls;
using GalreTro;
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
		public void CoinPackIsDeclinedUnpaidAndAPaidOneGoesToTheServersCheck()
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

				// a paid one: its receipt goes to the server, which does not credit a receipt it cannot verify,
				// and the store keeps the purchase pending
				pack.onClick.Invoke();
				UnityPurchasing.DeliverTestPurchase("com.match3duel.coins_small");
				Assert.False(PurchaseManager.Instance.isInProcess);
				Assert.True(RunUntil(() => log.Contains("consume_purchase_failed"), 600));
				Assert.Contains("MobilePurchaseHandler::NetworkManager::Purchased com.match3duel.coins_small successful=False", log);
				Assert.DoesNotContain(log, line => line.Contains("confirmed"));
				Assert.Equal(coins, Server.Game.Users.Single().coinBalance);
				Assert.Equal(coins, MainUser.Instance.GetUserState().coinBalance);
			}
			finally
			{
				Application.logMessageReceived -= collect;
			}
		}
	}
}
