using System.Collections.Generic;
using Match3Engine.Models;
using network;
using Newtonsoft.Json;
using UnityEngine;
using utils;

namespace view.teams
{
    public class JoinTeamPanel : UIPanel
    {
        private readonly List<TeamListItem> listItems = new List<TeamListItem>();

        private Transform listContent
        {
            get { return transform.Find("ScrollView/Viewport/Content"); }
        }

        public override void Enter()
        {
            if (listItems.Count == 0)
            {
                Search(string.Empty);
            }
        }

        protected void Search(string teamName)
        {
            ShowLoading();
            MetaGameServerManager.Instance.SearchTeam(teamName, r =>
            {
                HideLoading();
                if (!r.isSuccessful)
                {
                    return;
                }

                var teams = r.responseData["teams"] != null
                    ? JsonConvert.DeserializeObject<List<TeamModel>>(r.responseData["teams"].ToString(), new JsonSerializerSettings { ContractResolver = new CustomJsonResolver() })
                    : new List<TeamModel>();
                SetTeams(teams);
            });
        }

        private void SetTeams(List<TeamModel> teams)
        {
            foreach (var item in listItems)
            {
                PrefabManager.ReleaseOrDestroy(item.transform);
            }
            listItems.Clear();

            foreach (var team in teams)
            {
                var item = PrefabManager.InstantiatePrefab<TeamListItem>(PrefabTypes.Teams.TeamListItem);
                item.transform.SetParent(listContent, false);
                item.Init(team);
                listItems.Add(item);
            }

            if (teams.Count == 0)
            {
                NoResultsFound();
            }
        }

        protected virtual void NoResultsFound()
        {
        }
    }
}
