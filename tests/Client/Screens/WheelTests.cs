using System.Linq;
using controls;
using services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Client.Screens
{
	public class WheelTests : ScreensTestBase
	{
		[Fact]
		public void SpinAsksTheServerAndStopsOnItsPrizeAsManyTimesAsTheBadgeSaysThenOneIsRefused()
		{
			BootToHome();
			// the free stuff popup's wheel button, its badge the spins there are, opens the wheel
			Transform spinButton = AppManager.Flow.GoToPlace(AppPlace.PopupFreeStuff).transform.Find("Content/Top/SpinButton");
			int spins = spinButton.Find("ImageNotification").GetComponent<NotificationBadge>().NotificationCount;
			Assert.Equal(2, spins);
			spinButton.GetComponent<Button>().onClick.Invoke();
			var popup = AppManager.Flow.Popup.GetComponent<WheelPopup>();
			var wheel = popup.GetComponentInChildren<Wheel>();
			int coins = 0;
			for (int i = 0; i < spins; i++)
			{
				Assert.True(RunUntil(() => wheel.State == WheelState.Idle, 60), "no spin " + i);
				bool prizeShown = false;
				wheel.SpinComplete += () => prizeShown = true;
				wheel.transform.Find("SpinButton").GetComponent<Button>().onClick.Invoke();
				Assert.Equal(WheelState.Spinning, wheel.State);
				Assert.True(RunUntil(() => prizeShown, 3000));

				Assert.NotEqual(WheelState.Error, wheel.State);
				coins = Server.Game.Users.Single().coinBalance;
				Assert.Equal(coins, MainUser.Instance.GetUserState().coinBalance);
			}
			Assert.Equal(0, MainUser.Instance.GetUserState().spinBalance);

			// the wheel gives no spin back before the free one is due, and the server refuses one
			PlayerLoop.RunFrames(30);
			Assert.NotEqual(WheelState.Idle, wheel.State);
			Assert.StartsWith("Next spin available in", popup.transform.Find("Content/NextSpinText").GetComponent<TMPro.TMP_Text>().text);
			network.MetaGameNetworkResponse response = null;
			network.MetaGameServerManager.Instance.SpinWheel(r => response = r);
			Assert.True(RunUntil(() => response != null, 600));
			Assert.False(response.isSuccessful);
			Assert.Equal(coins, Server.Game.Users.Single().coinBalance);
		}
	}
}
