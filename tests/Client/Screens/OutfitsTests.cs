using System.Linq;
using controls;
using services;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Client.Screens
{
	public class OutfitsTests : ScreensTestBase
	{
		[Fact]
		public void ClaimedDailyOutfitIsOwnedAndNotOfferedAgain()
		{
			BootToHome();
			var screen = AppManager.Flow.GoToPlace(AppPlace.Outfits).GetComponent<OutfitsScreen>();
			PlayerLoop.RunFrames(30);
			var daily = screen.GetComponentInChildren<DailyOutfitItem>();
			string outfit = daily.dailyOutfitModel.id;

			daily.buttonCollect.onClick.Invoke();

			Assert.True(RunUntil(() => !daily.gameObject.activeSelf, 600), "the claimed outfit is still offered");
			Assert.Contains(outfit, MainUser.Instance.GetUserState().purchasedSkins);
			Assert.Contains(screen.GetComponentsInChildren<SkinViewItem>(), item => item.Model.id == outfit && item.IsOwned());
			Assert.Contains(outfit, Server.Game.Users.Single().purchasedSkins);
			// the default outfit and the claimed one: every outfit of the configuration
			Assert.Equal("2/2 collected", screen.transform.Find("Logo/CollectedText").GetComponent<TMP_Text>().text);
		}
	}
}
