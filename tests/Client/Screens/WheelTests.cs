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
		public void SpinAsksTheServerAndStopsOnItsPrizeThenOneWithNoneLeftIsRefused()
		{
			BootToHome();
			// the free stuff popup's wheel button opens the wheel
			AppManager.Flow.GoToPlace(AppPlace.PopupFreeStuff).transform.Find("Content/Top/SpinButton").GetComponent<Button>().onClick.Invoke();
			var popup = AppManager.Flow.Popup.GetComponent<WheelPopup>();
			PlayerLoop.RunFrames(30);
			var wheel = popup.GetComponentInChildren<Wheel>();
			Assert.Equal(WheelState.Idle, wheel.State);

			bool prizeShown = false;
			wheel.SpinComplete += () => prizeShown = true;
			wheel.transform.Find("SpinButton").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(WheelState.Spinning, wheel.State);
			Assert.True(RunUntil(() => prizeShown, 3000));

			Assert.NotEqual(WheelState.Error, wheel.State);
			Assert.Equal(0, MainUser.Instance.GetUserState().spinBalance);
			int coins = Server.Game.Users.Single().coinBalance;
			Assert.Equal(coins, MainUser.Instance.GetUserState().coinBalance);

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
