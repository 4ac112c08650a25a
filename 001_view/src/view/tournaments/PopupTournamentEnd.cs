using Match3Engine.Models;
using network;
using services;
using TMPro;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;
using view.chests;

namespace view.tournaments
{
    public class PopupTournamentEnd : PopupItem
    {
        private PendingTournamentEndMessage message;
        private SpecialEventRewardsPanel rewardsPanel;
        private Button collectButton;

        private void Awake()
        {
            appPlace = AppPlace.PopupTournamentEnd;
            isExitBackdrop = false;
            collectButton = content.Find("CollectButton").GetComponent<Button>();
            collectButton.onClick.AddListener(Collect);
            rewardsPanel = PrefabManager.InstantiatePrefab<SpecialEventRewardsPanel>(PrefabTypes.MasterLeague.SpecialEventRewardsPanel);
            rewardsPanel.transform.SetParent(content.Find("Rewards"), false);
        }

        public void Init(PendingTournamentEndMessage message)
        {
            this.message = message;
            content.Find("RankText").GetComponent<TMP_Text>().text = RankText(message.rank);
            foreach (Transform trophy in content.Find("Trophies"))
            {
                trophy.gameObject.SetActive(trophy.name == message.tier.ToString());
            }
            rewardsPanel.Init(message.rewards);
        }

        private static string RankText(int rank)
        {
            switch (rank)
            {
                case 1: return "Tournament champion!";
                case 2: return "Finalist!";
                default: return $"You reached place {rank}";
            }
        }

        private void Collect()
        {
            collectButton.interactable = false;
            MetaGameServerManager.Instance.DeletePendingServerMessage(message.id, response =>
            {
                if (!response.isSuccessful)
                {
                    collectButton.interactable = true;
                    return;
                }
                BackClicked();
                if (message.rewards != null && message.rewards.chests != null && message.rewards.chests.Count > 0)
                {
                    ChestOpenView.ClaimMultipleChests(message.rewards.chests);
                }
            });
        }
    }
}
