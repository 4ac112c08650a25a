using System.Collections.Generic;
using System.Linq;
using controls;
using UnityEngine;
using utils;

namespace view.teams
{
    public class MyTeamPanel : UIPanel
    {
        public static MyTeamPanel Instance { get; private set; }

        private Transform listContent;
        private readonly List<TeamEntryListItem> listItems = new List<TeamEntryListItem>();
        private readonly Dictionary<string, TeamEntryListItem> itemsByEntryId = new Dictionary<string, TeamEntryListItem>();

        private void Awake()
        {
            Instance = this;
            listContent = transform.Find("ScrollView/Viewport/Content");
        }

        public override void Enter()
        {
            Init();
        }

        public override void Init()
        {
            foreach (var item in listItems)
            {
                if (item != null)
                {
                    PrefabManager.ReleaseOrDestroy(item.transform);
                }
            }
            listItems.Clear();
            itemsByEntryId.Clear();

            var team = MainUser.Instance.GetUserState().team;
            if (team == null || team.teamEntries == null)
            {
                return;
            }

            var entries = team.teamEntries.OrderByDescending(entry => entry.trophies).ToList();
            for (int i = 0; i < entries.Count; i++)
            {
                var item = PrefabManager.InstantiatePrefab<TeamEntryListItem>(PrefabTypes.Teams.TeamEntryListItem);
                item.transform.SetParent(listContent, false);
                item.Init(entries[i], i);
                listItems.Add(item);
                itemsByEntryId[entries[i].teamEntryId] = item;
            }
        }

        public void ResetIndexes()
        {
            listItems.RemoveAll(item => item == null || !item.gameObject.activeInHierarchy);
            for (int i = 0; i < listItems.Count; i++)
            {
                listItems[i].SetIndex(i);
                listItems[i].transform.SetSiblingIndex(i);
            }
        }

        public void UpdateMyListItem()
        {
            var userState = MainUser.Instance.GetUserState();
            TeamEntryListItem myItem;
            if (userState.teamEntry != null && itemsByEntryId.TryGetValue(userState.teamEntry.teamEntryId, out myItem) && myItem != null)
            {
                myItem.Init(userState.teamEntry, myItem.index);
            }
        }
    }
}
