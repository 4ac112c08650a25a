/*
 * Renders one member row of a team list and handles taps on it. Init must run before the first
 * frame, since it looks up every child widget that Start later wires to handlers. Init fills the
 * row from a team entry and the current user's state, marking the row as the user's own when entry
 * ids match. A tap on the row opens either a stats popup or a teammate popup, depending on how the
 * two roles compare. The teammate popup's callbacks can remove this row or re-run Init with a new
 * entry, and both also notify MyTeamPanel.
 */
using System;
using Match3Engine.Data;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace view.teams
{
    public class TeamEntryListItem : MonoBehaviour
    {
        private Transform myBG;
        private MMText myName;
        private TMP_Text number;
        private utils.ImageLoader playerImage;
        private MMText ownerName;
        private MMText adminName;
        private MMText playerName;
        private Button challengeButton;
        private TMP_Text trophies;
        private TMP_Text helps;
        private TMP_Text stars;
        private Transform inactiveOverlay;
        private TeamEntryModel teamEntry;

        public int index { get; private set; }


        private void Start()
        {
            challengeButton.onClick.AddListener(SendChallenge);
            GetComponent<Button>().onClick.AddListener(() =>
            {
                var user = controls.MainUser.Instance.GetUserState();
                // If the viewer has no team entry, or their role value is greater than this
                // entry's, the teammate popup opens instead of stats.
                if (user.teamEntry != null && user.teamEntry.role <= teamEntry.role)
                {
                    ShowStats();
                }
                else
                {
                    var popup = controls.AppManager.Flow.GoToPlace(services.AppPlace.PopupTeammateBubble)
                        .GetComponent<PopupTeammateBubble>();
                    popup.Init(teamEntry, transform.position);
                    popup.onRemoved = () =>
                    {
                        // Removing the row leaves gaps in the numbering, so the panel renumbers
                        // the remaining rows.
                        utils.PrefabManager.ReleaseOrDestroy(transform);
                        MyTeamPanel.Instance.ResetIndexes();
                    };
                    popup.onPromoted = newTeamEntry =>
                    {
                        // Re-running Init with the same index rebuilds every label for the
                        // promoted entry without moving the row.
                        Init(newTeamEntry, index);
                        MyTeamPanel.Instance.UpdateMyListItem();
                    };
                }
            });
            playerImage.transform.parent.GetComponent<Button>().onClick.AddListener(ShowStats);
        }

        public void Init(TeamEntryModel p_teamEntry, int p_index)
        {
            // Child lookups run on every Init call, so the row can be safely re-initialised, as
            // the promotion callback does.
            teamEntry = p_teamEntry;
            myBG = transform.Find("MyBG");
            myName = transform.Find("MyName").GetComponent<MMText>();
            number = transform.Find("Number").GetComponent<TMP_Text>();
            playerImage = transform.Find("Image/PlayerImage").GetComponent<utils.ImageLoader>();
            ownerName = transform.Find("OwnerName").GetComponent<MMText>();
            adminName = transform.Find("AdminName").GetComponent<MMText>();
            playerName = transform.Find("PlayerName").GetComponent<MMText>();
            challengeButton = transform.Find("ChallengeButton").GetComponent<Button>();
            trophies = transform.Find("Trophies/Value").GetComponent<TMP_Text>();
            helps = transform.Find("Helps/Value").GetComponent<TMP_Text>();
            stars = transform.Find("Stars/Value").GetComponent<TMP_Text>();
            inactiveOverlay = transform.Find("InactiveOverlay");

            var user = controls.MainUser.Instance.GetUserState();
            var isMe = user.teamEntry != null && teamEntry.teamEntryId == user.teamEntry.teamEntryId;
            myBG.gameObject.SetActive(isMe);
            myName.gameObject.SetActive(isMe);
            playerName.gameObject.SetActive(!isMe);
            challengeButton.gameObject.SetActive(!isMe);
            // The challenge button is reset here because SendChallenge leaves it disabled with
            // "Sent!".
            challengeButton.interactable = true;
            challengeButton.transform.Find("Text").GetComponent<TMP_Text>().text = "Challenge";
            inactiveOverlay.gameObject.SetActive(teamEntry.inactive);
            // The online dot shows only for other members who are online and not inactive.
            transform.Find("Online").gameObject.SetActive(teamEntry.isOnline && !isMe && !teamEntry.inactive);
            SetIndex(p_index);

            // Only the first space-separated word is shown, e.g. "Ann Lee" becomes "Ann". Split
            // always returns at least one element, so an empty name gives "".
            var name = teamEntry.userName.Split(' ')[0];
            playerName.text = name;
            trophies.text = teamEntry.trophies.ToString();
            helps.text = teamEntry.totalHelpsGiven.ToString();
            stars.text = teamEntry.totalStarsEarned.ToString();

            if (teamEntry.role == EntryRoles.Member)
            {
                ownerName.gameObject.SetActive(false);
                adminName.gameObject.SetActive(false);
            }
            else
            {
                // An owner or admin row hides the normal name labels and shows one role label
                // instead. That label takes the y position of the label it replaces, and reads
                // "You" for the user's own row.
                var nameText = teamEntry.role == EntryRoles.Admin ? adminName : ownerName;
                var otherNameText = teamEntry.role == EntryRoles.Admin ? ownerName : adminName;

                playerName.gameObject.SetActive(false);
                myName.gameObject.SetActive(false);
                otherNameText.gameObject.SetActive(false);
                nameText.gameObject.SetActive(true);
                nameText.transform.localPosition = new Vector3(nameText.transform.localPosition.x,
                    isMe ? myName.transform.localPosition.y : playerName.transform.localPosition.y,
                    nameText.transform.localPosition.z);
                nameText.text = isMe ? "You" : name;
            }

            var pictureUrl = teamEntry.pictureUrl;
            if (string.IsNullOrEmpty(pictureUrl))
            {
                // An empty or null URL falls back to the default image instead of starting a load.
                playerImage.SetToDefault();
            }
            else
            {
                playerImage.LoadImage(pictureUrl);
            }
        }

        public void SetIndex(int p_index)
        {
            index = p_index;
            // The stored index is zero-based, while the label is one-based, e.g. index 0 shows
            // "1".
            number.text = (index + 1).ToString();
        }

        private void SendChallenge()
        {
            // The button is disabled before sending, so repeated taps cannot send repeated
            // challenges. Only Init re-enables it.
            challengeButton.interactable = false;
            challengeButton.transform.Find("Text").GetComponent<TMP_Text>().text = "Sent!";
            network.PhotonNetworkManager.Instance.ChallengeFriend(new[] {teamEntry.userId});
        }

        private void ShowStats()
        {
            var popup = controls.AppManager.Instance.flow.GoToPlace(services.AppPlace.PopupStats)
                .GetComponent<ui.profile.PopupStats>();
            // The user's own stats come from local state, while other members' stats are fetched
            // by user id.
            if (teamEntry.userId == controls.MainUser.Instance.GetUserState().userId)
            {
                popup.ShowStats(controls.MainUser.Instance.GetUserState(), false);
            }
            else
            {
                popup.LoadAndShowUserStats(teamEntry.userId);
            }
        }
    }
}
