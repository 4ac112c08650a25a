using controls;
using services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Client.Screens
{
	public class RewardedVideoTests : ScreensTestBase
	{
		[Fact]
		public void WatchedVideoForFreeCoinsGivesTheCoins()
		{
			BootToHome();
			var popup = AppManager.Flow.GoToPlace(AppPlace.PopupFreeStuff);
			var button = popup.GetComponentInChildren<ui.RewardedVideoButton>().GetComponent<Button>();
			Assert.True(RunUntil(() => button.interactable, 100), "no video to watch");
			int coins = MainUser.Instance.GetUserState().coinBalance;

			button.onClick.Invoke();

			Assert.True(RunUntil(() => MainUser.Instance.GetUserState().coinBalance == coins + Configurations.general.rvCoinReward, 300));
			Assert.True(Configurations.general.rvCoinReward > 0);
		}
	}
}
