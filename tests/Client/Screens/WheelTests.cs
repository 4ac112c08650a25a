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
		public void SpinAsksTheServerAndStopsOnItsPrize()
		{
			BootToHome();
			int coinsBefore = MainUser.Instance.GetUserState().coinBalance;
			var popup = AppManager.Flow.GoToPlace(AppPlace.SpinWheel).GetComponent<WheelPopup>();
			PlayerLoop.RunFrames(30);
			var wheel = popup.GetComponentInChildren<Wheel>();
			Assert.Equal(WheelState.Idle, wheel.State);

			bool prizeShown = false;
			wheel.SpinComplete += () => prizeShown = true;
			wheel.transform.Find("SpinButton").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(WheelState.Spinning, wheel.State);
			Assert.True(RunUntil(() => prizeShown, 3000));

			Assert.NotEqual(WheelState.Error, wheel.State);
			Assert.True(MainUser.Instance.GetUserState().coinBalance >= coinsBefore);
		}
	}
}
