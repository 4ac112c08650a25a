using Match3Engine.Models;
using network;
using services;
using ui.screens;
using UnityEngine.UI;
using utils;
using view.chests;

namespace view.tournaments
{
    /// <summary>
    /// A popup showing the rewards a pending server message brings; collecting deletes the message and opens its chests
    /// </summary>
    public abstract class PopupRewardsMessage : PopupItem
    {
        private PendingServerMessage message;
        private SpecialEventRewardsModel rewards;
        private SpecialEventRewardsPanel rewardsPanel;
        private Button collectButton;

        protected void Setup(AppPlace place)
        {
            appPlace = place;
            isExitBackdrop = false;
            collectButton = content.Find("CollectButton").GetComponent<Button>();
            collectButton.onClick.AddListener(Collect);
            rewardsPanel = PrefabManager.InstantiatePrefab<SpecialEventRewardsPanel>(PrefabTypes.MasterLeague.SpecialEventRewardsPanel);
            rewardsPanel.transform.SetParent(content.Find("Rewards"), false);
        }

        protected void ShowRewards(PendingServerMessage message, SpecialEventRewardsModel rewards)
        {
            this.message = message;
            this.rewards = rewards;
            rewardsPanel.Init(rewards);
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
                if (rewards != null && rewards.chests != null && rewards.chests.Count > 0)
                {
                    ChestOpenView.ClaimMultipleChests(rewards.chests);
                }
            });
        }
    }
}
