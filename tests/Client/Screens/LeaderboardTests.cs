using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using network;
using Newtonsoft.Json.Linq;
using TMPro;
using ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Client.Screens
{
	public class LeaderboardTests : ScreensTestBase
	{
		// The server's leaderboard answer, as FriendsLeaderboardPanel reads it.
		const string FriendsAnswer = @"{ ""success"": true, ""data"": { ""leaderboardData"": [
			{ ""userId"": ""ann"", ""userName"": ""Ann Lee"", ""trophiesEarned"": 1500, ""teamName"": ""Stars"" },
			{ ""userId"": ""me"", ""userName"": ""Me"", ""trophiesEarned"": 1200 },
			{ ""userId"": ""bob"", ""userName"": ""Bob"", ""trophiesEarned"": 900 } ] } }";

		[Fact]
		public void FriendsListIsFilledFromTheServerAnswerInRankOrder()
		{
			var list = PlayerLoop.Placeholder("ScrollViewItemsList").AddComponent<LeaderboardScrollList>();
			bool completed = false;
			list.complete = () => completed = true;
			var response = new MetaGameNetworkResponse(JObject.Parse(FriendsAnswer));

			list.UpdateList(response.responseData["leaderboardData"].ToObject<List<object>>(), WeeklyLeaderboardTab.Friends);

			Assert.True(completed);
			var rows = list.ContainerTransform.GetComponentsInChildren<ui.screens.LeaderboardUserItem>(true).ToList();
			Assert.Equal(3, rows.Count);
			Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r.transform.Find("TextRank").GetComponent<TMP_Text>().text));
			Assert.Equal("You", rows[1].transform.Find("TextNameShort").GetComponent<TMP_Text>().text);
			Assert.True(rows[1].transform.Find("BackgroundMe").gameObject.activeSelf);
			Assert.Equal("Stars", rows[0].transform.Find("TextTeamShort").GetComponent<TMP_Text>().text);
		}

		[Fact]
		public void NewAnswerReplacesTheRowsOfThePreviousOne()
		{
			var list = PlayerLoop.Placeholder("ScrollViewItemsList").AddComponent<LeaderboardScrollList>();
			var entries = new MetaGameNetworkResponse(JObject.Parse(FriendsAnswer)).responseData["leaderboardData"].ToObject<List<object>>();
			list.UpdateList(entries, WeeklyLeaderboardTab.Global);
			list.UpdateList(entries.Take(1).ToList(), WeeklyLeaderboardTab.Global);
			PlayerLoop.RunFrames(2);

			Assert.Single(list.ContainerTransform.GetComponentsInChildren<ui.screens.LeaderboardUserItem>(false));
		}

		[Fact]
		public void LeaderboardPopupShowsTheServersGlobalBoard()
		{
			BootToHome();
			controls.AppManager.Flow.GoToPlace(services.AppPlace.PopupLeaderboard);
			var list = controls.AppManager.Flow.Popup.GetComponentInChildren<LeaderboardScrollList>();
			Assert.True(RunUntil(() => list.ContainerTransform.childCount > 0, 600));
		}

		[Fact]
		public void FriendsTabRanksOnlyTheUserAndFriends()
		{
			string friend = SignUp("friend-device")["userId"];
			SignUp("stranger-device");
			Server.Game.Handle("friends/become", new Dictionary<string, string>(Me) { ["friendUserId"] = friend });
			BootToHome();

			MetaGameNetworkResponse global = null, friends = null;
			MetaGameServerManager.Instance.GetLeaderboardData(WeeklyLeaderboardTab.Global, 0, r => global = r);
			MetaGameServerManager.Instance.GetLeaderboardData(WeeklyLeaderboardTab.Friends, 0, r => friends = r);
			Assert.True(RunUntil(() => global != null && friends != null, 300));

			Assert.Equal(3, global.responseData["leaderboardData"].Count());
			Assert.Equal(new[] { Me["userId"], friend }.OrderBy(id => id), friends.responseData["leaderboardData"].Select(e => (string)e["userId"]).OrderBy(id => id));
		}
	}
}