using controls;
using Firebase.Database;
using Match3Engine.Models;
using network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace view.teams
{
    public class TeamRequestMessage : TeamMessage
    {
        private string teamEntryId;
        private string userId;
        private string userName;
        private string itemName;
        private int current;
        private int target;

        private MMText userNameText;
        private TMP_Text itemText;
        private TMP_Text progressText;
        private Image progressFill;
        private Button helpButton;
        private Button claimButton;

        void Awake()
        {
            userNameText = transform.Find("UserName").GetComponent<MMText>();
            itemText = transform.Find("ItemText").GetComponent<TMP_Text>();
            progressText = transform.Find("Progress/Text").GetComponent<TMP_Text>();
            progressFill = transform.Find("Progress/Fill").GetComponent<Image>();
            helpButton = transform.Find("HelpButton").GetComponent<Button>();
            claimButton = transform.Find("ClaimButton").GetComponent<Button>();
            helpButton.onClick.AddListener(GiveHelp);
            claimButton.onClick.AddListener(Claim);
        }

        public override void SetData(DataSnapshot snapshot)
        {
            base.SetData(snapshot);
            teamEntryId = snapshot.Child("teamEntryId").Value.ToString();
            userId = snapshot.Child("userId").Value.ToString();
            userName = snapshot.Child("userName").Value.ToString();
            itemName = snapshot.Child("itemName").Value.ToString();
            current = int.Parse(snapshot.Child("current").Value.ToString());
            target = int.Parse(snapshot.Child("target").Value.ToString());
            SetView();
        }

        public void SetMyTeamRequestData()
        {
            var userState = MainUser.Instance.GetUserState();
            TeamRequestModel request = userState.teamEntry.teamRequest;
            teamEntryId = userState.teamEntry.teamEntryId;
            userId = userState.userId;
            userName = userState.userName;
            itemName = request.itemName;
            current = request.current;
            target = request.target;
            timestamp = request.requestedTime;
            SetView();
        }

        private void SetView()
        {
            var userState = MainUser.Instance.GetUserState();
            bool isMine = userId == userState.userId;
            userNameText.text = isMine ? "You" : userName;
            itemText.text = itemName;
            progressText.text = $"{current}/{target}";
            progressFill.fillAmount = target > 0 ? Mathf.Clamp01((float)current / target) : 0;

            helpButton.gameObject.SetActive(!isMine && current < target);
            claimButton.gameObject.SetActive(isMine && userState.teamEntry.teamRequest != null && userState.teamEntry.teamRequest.IsClaimable());
        }

        private void GiveHelp()
        {
            helpButton.interactable = false;
            MetaGameServerManager.Instance.GiveHelp(teamEntryId, r =>
            {
                if (r.isSuccessful)
                {
                    current++;
                    SetView();
                }
                helpButton.interactable = true;
            });
        }

        private void Claim()
        {
            claimButton.interactable = false;
            MetaGameServerManager.Instance.ClaimTeamRequest(r =>
            {
                claimButton.interactable = true;
                if (r.isSuccessful)
                {
                    claimButton.gameObject.SetActive(false);
                }
            });
        }
    }
}
