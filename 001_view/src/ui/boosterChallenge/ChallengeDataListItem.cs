/*
 * Challenge-list row that wraps the given player fields in a ChallengeData and passes its derived
 * id, name and picture URL to the base Init. It also shows win and loss counts against that
 * player. Callers can opt in to a tap-to-view-stats behavior on the picture.
 */
using controls;
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ui.profile;
using services;


namespace ui.boosterChallenge
{
    public class ChallengeDataListItem : BoosterChallengeListItem
    {
        public ChallengeData challengeData;

        public void Init(string userId, string fbUserId = null, string userName = null, string picUrl = null, bool isOnline = false)
        {
            UserState mainUser = MainUser.Instance.GetUserState();

            challengeData = new ChallengeData();
            challengeData.userId = userId;
            challengeData.fbUserId = fbUserId;
            challengeData.userName = userName;
            challengeData.picUrl = picUrl;
            challengeData.isOnline = isOnline;
            // Converting to a UserState gives the id, name and picture URL in the form the base
            // Init expects.
            var userState = challengeData.ToUserState();
            
            Init(userState.userId, userState.userName, userState.PictureUrl(), challengeData.isOnline);

            transform.Find("Won/Text").GetComponent<TMP_Text>().text = challengeData.wonAgainst.ToString();
            // Losses are derived rather than stored. For example, 7 played and 4 won shows 3 lost.
            transform.Find("Lost/Text").GetComponent<TMP_Text>().text = (challengeData.playedAgainst - challengeData.wonAgainst).ToString();
        }

        public void SetShowStats()
        {
            // The listener goes on the picture's parent button. Calling this more than once before
            // a reset would register ShowStats more than once.
            playerImage.transform.parent.GetComponent<Button>().onClick.AddListener(ShowStats);
        }

        void ShowStats()
        {
            PopupStats popupUserStats = AppManager.Instance.flow.GoToPlace(AppPlace.PopupStats).GetComponent<PopupStats>();

            // The local user's stats come from the in-memory state. Any other user's stats are
            // fetched by id.
            if(challengeData.userId == MainUser.Instance.GetUserState().userId)
            {
                popupUserStats.ShowStats(MainUser.Instance.GetUserState(), false);
            }
            else
            {
                popupUserStats.LoadAndShowUserStats(challengeData.userId, false);
            }
        }

        public override void ResetPrefab()
        {
            base.ResetPrefab();

            // This also clears the stats listener, so a reused row does not keep opening stats
            // unless SetShowStats is called again.
            if (playerImage != null)
                playerImage.transform.parent.GetComponent<Button>().onClick.RemoveAllListeners();
        }
    }
}
