/*
 * Shows the friends leaderboard. Awake finds the scroll list and spinner and sets the row prefab,
 * so it must run before Populate; Populate shows the spinner and requests Friends-tab leaderboard
 * data, and the callback hides the spinner and hands the raw "leaderboardData" list to the scroll
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using utils;
using network;

namespace ui.friends
{
	public class FriendsLeaderboardPanel : MonoBehaviour
	{
		private LeaderboardScrollList friendsList;
		private Transform spinner;

		private void Awake()
		{
			friendsList = transform.Find("ScrollViewItemsList").GetComponent<LeaderboardScrollList>();
			friendsList.prefabType = PrefabTypes.UI.LeaderBoardUserItemFriends;
			spinner = transform.Find("spinner");
		}

		public void Populate()
		{
			Debug.Log("FriendsLeaderboardPanel - Populate");

            spinner.gameObject.SetActive(true);
			MetaGameServerManager.Instance.GetLeaderboardData(Match3Engine.Data.WeeklyLeaderboardTab.Friends, 0, OnLeaderboardDataReceived);
		}

		private void OnLeaderboardDataReceived(MetaGameNetworkResponse response)
		{
			spinner.gameObject.SetActive(false);
			List<object> leaderboardDataList = response.responseData["leaderboardData"].ToObject<List<object>>();
			friendsList.UpdateList(leaderboardDataList, Match3Engine.Data.WeeklyLeaderboardTab.Friends);
		}
	}
}
