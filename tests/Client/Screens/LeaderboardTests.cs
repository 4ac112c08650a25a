using System.Collections.Generic;
using System.Linq;
using controls;
using Match3Engine.Data;
using network;
using services;
using TMPro;
using ui;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Client.Screens
{
	public class LeaderboardTests : ScreensTestBase
	{
		[Fact]
		public void LeaderboardPopupRanksTheServersPlayersAndATabReplacesTheBoard()
		{
			SignUp("ann-device");
			SignUp("bob-device");
			BootToHome();

			var popup = AppManager.Flow.GoToPlace(AppPlace.PopupLeaderboard);
			var list = popup.GetComponentInChildren<LeaderboardScrollList>();
			Assert.True(RunUntil(() => list.ContainerTransform.childCount == 3, 600));
			var rows = list.ContainerTransform.GetComponentsInChildren<LeaderboardUserItem>(true);
			Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r.transform.Find("TextRank").GetComponent<TMP_Text>().text));
			var mine = rows.Single(r => r.transform.Find("TextNameShort").GetComponent<TMP_Text>().text == "You");
			Assert.True(mine.transform.Find("BackgroundMe").gameObject.activeSelf);
			// a second on, the list hides the rows off screen: these are on it
			RunUntil(() => false, 120);
			Assert.All(rows, r => Assert.True(r.gameObject.activeSelf));

			// the server has no team: the teams board replaces the players' rows with none
			popup.transform.Find("Content/Background/Tabs/ButtonTeams").GetComponent<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => list.ContainerTransform.childCount == 0, 600));
		}

		[Fact]
		public void ALeaderboardThatFailedToLoadStopsItsSpinnerAndATabLoadsAgain()
		{
			SignUp("ann-device");
			BootToHome();
			PlayerPrefs.SetString("serverAddress", "http://127.0.0.1:9/");   // nothing listens: the requests fail

			var popup = AppManager.Flow.GoToPlace(AppPlace.PopupLeaderboard);
			var spinner = popup.transform.Find("Content/Background/Panels/Spinner").gameObject;
			Assert.True(RunUntil(() => !spinner.activeSelf, 5000));
			PlayerPrefs.SetString("serverAddress", Server.Address);
			popup.transform.Find("Content/Background/Tabs/ButtonCountry").GetComponent<Button>().onClick.Invoke();
			var list = popup.GetComponentInChildren<LeaderboardScrollList>();
			Assert.True(RunUntil(() => list.ContainerTransform.childCount == 2, 600));

			PlayerPrefs.SetString("serverAddress", "http://127.0.0.1:9/");
			var daily = AppManager.Flow.GoToPlace(AppPlace.PopupDailyTournamentLeaderboard);
			var dailySpinner = daily.transform.Find("Content/Background/Panels/Spinner").gameObject;
			Assert.True(dailySpinner.activeSelf);
			Assert.True(RunUntil(() => !dailySpinner.activeSelf, 5000));
		}

		[Fact]
		public void FriendsTabRanksOnlyTheUserAndFriends()
		{
			string friend = SignUp("friend-device")["userId"];
			SignUp("stranger-device");
			Server.Game.Handle("friends/become", new Dictionary<string, string>(Me) { ["friendUserId"] = friend });
			BootToHome();

			MetaGameNetworkResponse friends = null;
			MetaGameServerManager.Instance.GetLeaderboardData(WeeklyLeaderboardTab.Friends, 0, r => friends = r);
			Assert.True(RunUntil(() => friends != null, 300));

			Assert.Equal(new[] { Me["userId"], friend }.OrderBy(id => id), friends.responseData["leaderboardData"].Select(e => (string)e["userId"]).OrderBy(id => id));
		}
	}
}