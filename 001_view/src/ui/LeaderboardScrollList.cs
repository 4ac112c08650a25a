using System;
using System.Collections;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json.Linq;
using ui.screens;
using UnityEngine;
using utils;

namespace ui
{
    public class LeaderboardScrollList : ScrollViewItemsList
    {
        public PrefabTypes.UI prefabType = PrefabTypes.UI.LeaderBoardUserItem;
        public bool showInvitePanel = true;
        public Action complete;

        // Fills the list with one row per entry (players, teams or daily tournament players), ranked in the given order.
        public void UpdateList(object entries, WeeklyLeaderboardTab tab)
        {
            Clear();
            StartPopulate();

            UserState userState = MainUser.Instance.GetUserState();
            var entryList = (IList)entries;
            for (int i = 0; i < entryList.Count; i++)
            {
                object entry = entryList[i];
                int rank = i + 1;
                GameObject item;
                if (entry is TeamModel)
                {
                    var team = (TeamModel)entry;
                    item = PrefabManager.InstantiatePrefab(PrefabTypes.UI.LeaderBoardTeamItem);
                    item.GetComponent<LeaderboardTeamItem>().Init(team, rank, userState.team != null && userState.team.teamId == team.teamId);
                }
                else if (entry is LeaderboardDailyTournamentModel)
                {
                    var dailyEntry = (LeaderboardDailyTournamentModel)entry;
                    bool isUser = dailyEntry.userId == userState.userId;
                    item = PrefabManager.InstantiatePrefab(PrefabTypes.UI.LeaderboardDailyTournamentItem);
                    item.GetComponent<LeaderboardDailyTournamentItem>().Init(dailyEntry, rank, isUser, false);
                }
                else
                {
                    var userEntry = entry as LeaderboardEntryModel ?? JObject.FromObject(entry).ToObject<LeaderboardEntryModel>();
                    item = PrefabManager.InstantiatePrefab(prefabType);
                    item.GetComponent<LeaderboardUserItem>().Init(userEntry, userEntry.rank > 0 ? userEntry.rank : rank, userEntry.userId == userState.userId, tab);
                }
                Add(item);
            }

            if (showInvitePanel && tab == WeeklyLeaderboardTab.Friends)
            {
                GameObject invitePanel = PrefabManager.InstantiatePrefab(PrefabTypes.UI.InviteAndSharePanel);
                Add(invitePanel);
            }

            EndPopulate();
            complete?.Invoke();
        }
    }
}
