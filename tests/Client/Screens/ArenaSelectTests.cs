using controls;
using ExitGames.Client.Photon.LoadBalancing;
using Match3Engine.Data;
using network;
using services;
using ui;
using UnityEngine.UI;
using Xunit;

namespace Tests.Client.Screens
{
	public class ArenaSelectTests : ScreensTestBase
	{
		[Fact]
		public void PlayPicksABoosterAndAsksForAMatchInTheUsersArena()
		{
			BootToHome();
			var home = (ArenaSelectView)AppManager.Flow.Section;
			Assert.True(RunUntil(() => PhotonNetworkManager.Instance.CurrentLobby == TypedLobby.MatchMakingLobby, 600));

			home.transform.Find("ButtonPlay").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(AppPlace.PopupBoosterSelect, AppManager.Flow.CurrentPlace);
			var boosterSelect = AppManager.Flow.Popup.GetComponent<PopupBoosterSelect>();
			boosterSelect.OnBoosterActionButtonClicked(SpecialAbilityType.Hammer);

			Assert.Equal(AppPlace.PopupMatchMaking, AppManager.Flow.CurrentPlace);
			Assert.True(RunUntil(() => PhotonNetworkManager.Instance.State == ClientState.Joining || PhotonNetworkManager.Instance.State == ClientState.Joined, 120));
		}
	}
}
