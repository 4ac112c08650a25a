/*
 * Shows a confirmation popup for a low-activity team message and, if the player confirms, leaves
 * the team. Show opens the popup place and deletes the pending message by its id. Awake sets the
 * place and binds the yes action. The leave callback either switches to the join tab or reports
 * the failure reason and resets the buttons.
 */
using Match3Engine.Models;
using network;
using services;
using ui.notifications;
using ui.screens;


namespace view.teams
{
    public class PopupLowActivityTeam : PopupConfirmation
    {
        public static void Show(PendingLowActivityTeamMessage message)
        {
            controls.AppManager.Flow.GoToPopup(AppPlace.PopupLowActivityTeam).GetComponent<PopupLowActivityTeam>();
            MetaGameServerManager.Instance.DeletePendingServerMessage(message.id);
        }

        protected override void Awake()
        {
            // The base setup runs first, and only then are the place and the yes handler
            // overwritten.
            base.Awake();

            appPlace = AppPlace.PopupLowActivityTeam;
            onYes = LeaveAndGoToTeamJoin;
        }

        private void LeaveAndGoToTeamJoin()
        {
            MetaGameServerManager.Instance.LeaveTeam(r => {

                if (r.isSuccessful)
                {
                    TeamsScreen.Instance.ShowJoinTeamTab();
                    // This is the same branch as in the join-team popup: close the popup if teams
                    // is current, otherwise navigate to teams.
                    if (controls.AppManager.Instance.flow.CurrentPlace == AppPlace.Teams)
                    {
                        BackClicked();
                    }
                    else
                    {
                        controls.AppManager.Flow.GoToPlace(AppPlace.Teams);
                    }
                }
                else
                {
                    NotificationsManager.Instance.EnqueueInfoMessage("Can't leave team", r.failureReason);
                    // Runs only on failure, because the success path moves away from this popup
                    // instead.
                    ResetButtons();
                }
            });
        }
    }
}
