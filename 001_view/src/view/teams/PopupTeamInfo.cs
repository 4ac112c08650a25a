/*
 * Shows a team's details in a popup and offers join, edit or leave actions that depend on the
 * viewer's own membership and role. Static fields hold one pending team fetched by id and invite
 * code, so an invite can be loaded ahead of time. That team is later either shown through
 * ShowPendingTeam or joined directly through JoinPendingTeam, and both clear the pending state.
 * Init fills the labels and decides which buttons appear and whether an invite allows joining a
 * closed team. Join, SendJoinRequest and Leave call the server, ask for confirmation where a team
 * would be left, and re-enable their buttons on failure or cancel.
 */
using network;
using services;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;
using System.Collections.Generic;
using System.Linq;
using controls;
using Match3Engine.Models;
using ui.notifications;
using TMPro;
using Newtonsoft.Json;
using Debug = UnityEngine.Debug;

namespace view.teams
{
    public class PopupTeamInfo : PopupItem
    {
        /// <summary>
        /// Pending state is shared by all instances; an expiry of -1 means the server supplied
        /// none.
        /// </summary>
        private static TeamModel pendingTeam;
        private static string pendingInviteCode;
        private static int pendingInviteExpiry = -1;

        private Image background;
        private Image iconImage;
        private TMP_Text teamName;
        private TMP_Text description;
        private TMP_Text teamTrophies;
        private TMP_Text members;
        private TMP_Text helps;
        private TMP_Text requiredTrophies;
        private TMP_Text teamType;
        private TMP_InputField password;
        private TMP_Text activityLevelText;

        private Button joinButton;
        private Button editButton;
        private Button leaveButton;

        private Transform wonLastSeason;

        private TeamModel team;
        private string inviteCode;
        private int codeExpiry;

        public static void FetchPendingTeam(string teamId, string inviteCode, System.Action callback = null)
        {
            // The code is stored before the request, so it changes even if the fetch fails and
            // pendingTeam keeps its earlier value.
            pendingInviteCode = inviteCode;

            MetaGameServerManager.Instance.GetTeamInfo(teamId, pendingInviteCode, r =>
            {
                // The callback runs only when the request succeeds and returns a team; a failure
                // is not reported to the caller.
                if (r.isSuccessful && r.responseData["team"] != null)
                {
                    pendingTeam = JsonConvert.DeserializeObject<TeamModel>(r.responseData["team"].ToString(),
                        new JsonSerializerSettings() {ContractResolver = new CustomJsonResolver()});

                    // If the response has no inviteExpiry, the previous pendingInviteExpiry is
                    // kept.
                    if (r.responseData["inviteExpiry"] != null)
                    {
                        pendingInviteExpiry = (int)r.responseData["inviteExpiry"];
                    }

                    callback?.Invoke();
                }
            });
        }

        public static bool HavePendingTeam()
        {
            return pendingTeam != null;
        }

        public static void ShowPendingTeam()
        {
            if (pendingTeam == null)
            {
                return;
            }

            // Init receives the pending values before they are cleared and copies them into
            // instance fields.
            AppManager.Flow.GoToPlace(AppPlace.PopupTeamInfo).GetComponent<PopupTeamInfo>().Init(pendingTeam, p_inviteCode: pendingInviteCode, inviteExpiry: pendingInviteExpiry);

            pendingTeam = null;
            pendingInviteCode = null;
            pendingInviteExpiry = -1;
        }

        public static void JoinPendingTeam()
        {
            // Does nothing if the user already belongs to a team or nothing is pending; only the
            // invite code is sent, with no password.
            if (MainUser.Instance.GetUserState().team != null || pendingTeam == null)
            {
                return;
            }

            // The name is captured because pendingTeam is cleared below, possibly before the
            // response arrives.
            var teamName = pendingTeam.name;
            MetaGameServerManager.Instance.JoinTeam(pendingTeam.teamId, null, pendingInviteCode, r =>
            {
                if (r.isSuccessful)
                {
                    TeamsScreen.Instance.SetState();
                    NotificationsManager.Instance.EnqueueInfoMessage("Team joined", "You've joined " + teamName);
                    OneSignal.SendTag("joined_team", "true");
                }
            });

            // Pending state is cleared whether or not the join later succeeds.
            pendingTeam = null;
            pendingInviteCode = null;
            pendingInviteExpiry = -1;
        }

        private void Awake()
        {
            appPlace = AppPlace.PopupTeamInfo;
            // Only the confirmation popup may open above this one, which Join and Leave rely on.
            allowedPopupOnTop = new List<AppPlace>() { AppPlace.PopupConfirmation };

            background = content.Find("Background").GetComponent<Image>();
            iconImage = content.Find("Image/IconImage").GetComponent<Image>();
            teamName = content.Find("TeamName").GetComponent<TMP_Text>();
            description = content.Find("Description").GetComponent<TMP_Text>();
            password = content.Find("Password/Input").GetComponent<TMP_InputField>();
            joinButton = content.Find("JoinButton").GetComponent<Button>();
            editButton = content.Find("EditButton").GetComponent<Button>();
            leaveButton = content.Find("LeaveButton").GetComponent<Button>();

            wonLastSeason = content.Find("TeamCrown");
            // The crown stays hidden until Init applies the team's wonLastSeason flag.
            wonLastSeason.gameObject.SetActive(false);

            joinButton.onClick.AddListener(Join);
            editButton.onClick.AddListener(Edit);
            leaveButton.onClick.AddListener(Leave);

            var stats = content.Find("Stats");
            teamTrophies = stats.Find("Trophies/Value").GetComponent<TMP_Text>();
            members = stats.Find("Members/Value").GetComponent<TMP_Text>();
            helps = stats.Find("Helps/Value").GetComponent<TMP_Text>();
            requiredTrophies = stats.Find("RequiredTrophies/Value").GetComponent<TMP_Text>();
            teamType = stats.Find("TeamType/Value").GetComponent<TMP_Text>();
            activityLevelText = stats.Find("ActivityMeasure/Value").GetComponent<TMP_Text>();
        }

        public void Init(TeamModel p_team, bool readOnly = false, string p_inviteCode = null, int inviteExpiry = -1)
        {
            team = p_team;
            inviteCode = p_inviteCode;
            // A team without an icon leaves the image's current sprite in place.
            if (!string.IsNullOrEmpty(team.icon))
            {
                iconImage.sprite = SharedSpritesMap.GetTeamIconSprite(team.icon);
            }
            wonLastSeason.gameObject.SetActive(team.wonLastSeason);
            teamName.text = team.name;
            description.text = team.description;


            teamTrophies.text = $"<sprite name=trophy> {team.trophies.AddCommasToNumber()}";
            // Capacity shows the larger of the configured maximum and the member count. With a
            // maximum of 50 and 52 members, it reads 52/52 rather than 52/50.
            members.text = team.memberCount + "/" + Mathf.Max(team.memberCount, Configurations.general.maxUsersInTeam);
            helps.text = team.helpsThisWeek.ToString();
            requiredTrophies.text = $"<sprite name=trophy> {team.trophiesRequired}";
            teamType.text = team.isOpen ? "Open" : "Closed";

            // The rounded activity maps to Low below 3, Medium from 3 to 6 and High from 7 up; for
            // example, 2.6 rounds to 3 and shows Medium.
            int activityLevel = Mathf.RoundToInt(team.activityMeasure);
            if(activityLevel < 3)
            {
                activityLevelText.text = "Low";
            }
            else if(activityLevel < 7)
            {
                activityLevelText.text = "Medium";
            }
            else
            {
                activityLevelText.text = "High";
            }

            var myTeam = MainUser.Instance.GetUserState().team;
            var myTeamEntry = MainUser.Instance.GetUserState().teamEntry;
            if(readOnly)
            {
                joinButton.gameObject.SetActive(false);
                editButton.gameObject.SetActive(false);
                leaveButton.gameObject.SetActive(false);
            }
            else if (myTeamEntry != null && myTeam != null && myTeam.teamId == team.teamId)
            {
                joinButton.gameObject.SetActive(false);
                if (myTeamEntry.role == EntryRoles.Owner)
                {
                    editButton.gameObject.SetActive(true);
                    leaveButton.gameObject.SetActive(true);
                }
                else
                {
                    editButton.gameObject.SetActive(false);
                    leaveButton.gameObject.SetActive(true);
                    leaveButton.transform.localPosition = joinButton.transform.localPosition;
                }
            }
            else
            {
                joinButton.gameObject.SetActive(true);
                editButton.gameObject.SetActive(false);
                leaveButton.gameObject.SetActive(false);
            }

            // The password row is hidden for every team, so SendJoinRequest sends whatever text
            // the field already holds.
            password.transform.parent.gameObject.SetActive(false);
            // A closed team needs an invite code that has not expired against the estimated server
            // time. With the default expiry of -1, any non-negative server time counts as expired.
            if (!team.isOpen && joinButton.gameObject.activeSelf)
            {
                if (string.IsNullOrEmpty(inviteCode))
                {
                    joinButton.interactable = false;
                    joinButton.GetComponentInChildren<TMP_Text>().text = "Invite only";
                }
                else if (inviteExpiry < MetaGameServerManager.Instance.EstimatedServerTime)
                {
                    joinButton.interactable = false;
                    joinButton.GetComponentInChildren<TMP_Text>().text = "Invite expired";
                }
                else
                {
                    joinButton.interactable = true;
                    joinButton.GetComponentInChildren<TMP_Text>().text = "Join";
                }
            }
        }

        private void Join()
        {
            // Roles that compare above Admin are blocked from joining another team and get the
            // owner message.
            if(MainUser.Instance.GetUserState().team != null && MainUser.Instance.GetUserState().teamEntry.role > EntryRoles.Admin)
            {
                NotificationsManager.Instance.EnqueueInfoMessage("You are a team owner", "Give your team ownership before joining another");
                return;
            }

            // The button stays disabled until the request fails or the confirmation is declined,
            // which prevents duplicate requests.
            joinButton.interactable = false;

            if (MainUser.Instance.GetUserState().team == null)
            {
                SendJoinRequest();
            }
            else
            {
                var confirmation = AppManager.Instance.flow.GoToPlace(AppPlace.PopupConfirmation).GetComponent<PopupConfirmation>();
                // Leaving the current team happens through the join request itself, so the user
                // confirms it first.
                confirmation.SetText($"Are you sure you want to leave your team and join {team.name}");
                confirmation.onYes = () => {
                    SendJoinRequest();
                    confirmation.Close();
                };
                confirmation.onNo = () => {
                    joinButton.interactable = true;
                };
            }
        }

        private void SendJoinRequest()
        {
            MetaGameServerManager.Instance.JoinTeam(team.teamId, password.text, inviteCode, r =>
            {
                if (r.isSuccessful)
                {
                    BackClicked();

                    // After the popup closes, the view moves to the Teams screen if needed and
                    // then resets its tab.
                    if (AppManager.Instance.flow.CurrentPlace != AppPlace.Teams)
                    {
                        AppManager.Flow.GoToPlace(AppPlace.Teams);
                    }

                    TeamsScreen.Instance.SetDefaultTab();
                }
                else
                {
                    joinButton.interactable = true;

                    // Failure reasons not listed here only re-enable the button and show no
                    // message.
                    switch (r.failureReason)
                    {
                        case "owner_cant_leave_team":
                            NotificationsManager.Instance.EnqueueInfoMessage("You are a team owner", "Give your team ownership before joining another");
                            break;
                        case "team_is_full":
                            NotificationsManager.Instance.EnqueueInfoMessage("Team already full", string.Empty);
                            break;
                        case "kicked_from_team":
                            NotificationsManager.Instance.EnqueueInfoMessage("Can't rejoin team", "You were removed from the team, try again in 24 hours");
                            break;
                        case "wrong_password":
                            NotificationsManager.Instance.EnqueueInfoMessage("Wrong password", "Please try again");
                            // Recoloring the field's label marks which requirement the join failed
                            // on.
                            password.transform.parent.Find("Label").GetComponent<TMP_Text>().color = EditTeamWindow.ERROR_COLOR;
                            break;
                        case "not_enough_trophies":
                            NotificationsManager.Instance.EnqueueInfoMessage("Not enough trophies", "Win some games and try agin!");
                            requiredTrophies.transform.parent.Find("Label").GetComponent<TMP_Text>().color = EditTeamWindow.ERROR_COLOR;
                            break;
                    }
                }
            });
        }

        private void Edit()
        {
            AppManager.Flow.GoToPlace(AppPlace.PopupEditTeam).GetComponent<PopupEditTeam>().Init(team);
        }

        private void Leave()
        {
            // An owner can leave only as the sole member; with more members, ownership must be
            // transferred first.
            if (MainUser.Instance.GetUserState().teamEntry.role == EntryRoles.Owner && team.memberCount > 1)
            {
                NotificationsManager.Instance.EnqueueInfoMessage("Can't leave team", "Transfer your team ownership before leaving");
                return;
            }

            leaveButton.interactable = false;

            var confirmation = AppManager.Instance.flow.GoToPlace(AppPlace.PopupConfirmation).GetComponent<PopupConfirmation>();
            confirmation.SetText("Are you sure you want to leave your team?");
            confirmation.onYes = () => {
                MetaGameServerManager.Instance.LeaveTeam(r =>
                {
                    // The confirmation closes only once the server responds, and the failure
                    // reason string is shown as the message.
                    confirmation.Close();

                    if (r.isSuccessful)
                    {
                        BackClicked();
                    }
                    else
                    {
                        NotificationsManager.Instance.EnqueueInfoMessage("Can't leave team", r.failureReason);
                        leaveButton.interactable = true;
                    }
                });
            };

            // Declining restores the leave button that was disabled before the confirmation
            // opened.
            confirmation.onNo = () => {
                leaveButton.interactable = true;
            };
        }
    }
}
