/*
 * Shows a popup that sends the player to the join tab of the teams screen. Show picks one of two
 * popup places from the type of the pending server message, opens it, and then deletes that
 * message by its id. Awake wires the button and puts the configured coin reward into the text. A
 * click disables the button, selects the join tab, and then either closes the popup or navigates
 * to the teams place.
 */
using Match3Engine.Models;
using network;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace view.teams
{
    public class PopupJoinTeam : PopupItem
    {
        private Image bg;
        private Button button;

        public static void Show(PendingServerMessage message)
        {
            // Removal messages get their own place, and every other message type falls back to the
            // join-team place.
            var place = message is PendingRemovedFromTeamMessage
                    ? services.AppPlace.PopupRemovedFromTeam
                    : services.AppPlace.PopupJoinTeam;

            controls.AppManager.Flow.GoToPopup(place).GetComponent<PopupJoinTeam>();

            MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
        }

        private void Awake()
        {
            button = content.Find("Button").GetComponent<Button>();
            button.onClick.AddListener(GoToTeamJoin);

            var rewardText = content.Find("JoinRewardText").GetComponent<TMPro.TMP_Text>();
            // Replaces the literal "100" in the prefab text with the configured reward, so text
            // without that substring stays unchanged.
            rewardText.text = rewardText.text.Replace("100", controls.Configurations.general.teamJoinCoinReward.ToString());

            isExitBackdrop = true;
        }

        private void GoToTeamJoin()
        {
            // The button is disabled first, so clicks during the transition cannot run this
            // handler a second time.
            button.interactable = false;
            
            TeamsScreen.Instance.ShowJoinTeamTab();
            // When teams is already the current place, closing the popup reveals it; otherwise the
            // flow navigates there.
            if (controls.AppManager.Instance.flow.CurrentPlace == services.AppPlace.Teams)
            {
                BackClicked();
            }
            else
            {
                controls.AppManager.Flow.GoToPlace(services.AppPlace.Teams);
            }
        }
    }
}
