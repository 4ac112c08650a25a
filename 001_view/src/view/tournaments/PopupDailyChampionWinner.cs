using Match3Engine.Models;
using network;
using services;
using TMPro;
using ui.screens;
using UnityEngine.UI;
using utils;
using view.chests;

namespace view.tournaments
{
    public class PopupDailyChampionWinner : PopupItem
    {
        private PendingDailyChampionMessage message;
        private SpecialEventRewardsPanel rewardsPanel;
        private Button collectButton;

        private void Awake()
        {
            appPlace = AppPlace.PopupDailyChampionWinner;
            isExitBackdrop = false;
            collectButton = content.Find("CollectButton").GetComponent<Button>();
            collectButton.onClick.AddListener(Collect);
            rewardsPanel = PrefabManager.InstantiatePrefab<SpecialEventRewardsPanel>(PrefabTypes.MasterLeague.SpecialEventRewardsPanel);
            rewardsPanel.transform.SetParent(content.Find("Rewards"), false);
        }

        public void Init(PendingDailyChampionMessage message)
        {
            this.message = message;
            content.Find("WinsText").GetComponent<TMP_Text>().text = $"{message.wins} wins in day {message.daysSinceDailyTournamentsStart + 1}";
            rewardsPanel.Init(message.rewards);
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
