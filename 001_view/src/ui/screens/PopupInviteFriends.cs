/*
 * Runs the invite-friends popup. Awake puts the configured coin reward into every text that
 * contains "XXX", including inactive ones, and wires the invite button to Share("other").
 * SetShareMode picks which panel to show from the coin balance. Share opens a channel-specific URL
 * or the native share sheet, then reports a "friend_share" event with the channel to the game
 * server and the analytics SDKs. Link builds the invite URL from the current user state.
 */
using System;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using DG.Tweening;
using controls;
using services;
using utils;


namespace ui.screens
{
    public class PopupInviteFriends : PopupItem
    {

        /// <summary>
        /// Stored by SetShareMode. Link does not read it: Link takes the team from the user state
        /// instead.
        /// </summary>
        string teamId;

        void Awake()
        {
            appPlace = AppPlace.PopupInviteFriends;

            foreach (TMPro.TMP_Text textItem in transform.GetComponentsInChildren<TMPro.TMP_Text>(true))
            {
                textItem.text = textItem.text.Replace("XXX", Configurations.general.friendJoinedCoinReward.ToString());
            }

            transform.Find("Content/ButtonInvite").GetComponent<Button>().onClick.AddListener(() => Share("other"));

        }

        public void SetShareMode(string teamId)
        {
            this.teamId = teamId;

            // A balance below 300 shows the NeedCoins panel. Any higher balance shows
            // WantFreeStuff.
            bool isFirstGame = MainUser.Instance.GetUserState().coinBalance < 300;

            content.Find("NeedCoins").gameObject.SetActive(isFirstGame);
            content.Find("WantFreeStuff").gameObject.SetActive(!isFirstGame);


        }

        void Share(string platform)
        {
            // The invite button passes "other", so that button goes through the native share
            // branch.
            if (platform == "whatsapp")
                UnityEngine.Application.OpenURL("whatsapp://send?text=" + WWW.EscapeURL(Link() + " " + Configurations.general.friendInviteShareText));
            else if (platform == "fb")
                UnityEngine.Application.OpenURL("fb-messenger://share?link=" + WWW.EscapeURL(Link()) + "&app_id=" + WWW.EscapeURL("YOUR_FACEBOOK_APP_ID"));
            else
                NativeShare.Instance.Share(Configurations.general.friendInviteShareText, null, Link());

            // These events are sent right after the share is started, whether or not the user
            // finishes sharing.
            network.MetaGameServerManager.Instance.ReportEvent("friend_share", new System.Collections.Generic.Dictionary<string, object>{
               { "channel", platform },
            });

            Facebook.Unity.FB.LogAppEvent(
                "friend_share", 1,
                new System.Collections.Generic.Dictionary<string, object>() { { "channel", platform } }
            );

            AppsFlyer.trackRichEvent("friend_share", new System.Collections.Generic.Dictionary<string, string>() { { "channel", platform } });
            FirebaseWrapper.LogEvent("friend_share", "channel", platform);
        }



        public static string Link()
        {
            var team = MainUser.Instance.GetUserState().team;

            // The prefix is followed by the team suffix if the user has a team, or the friend
            // suffix if not, then by the user id. For example, prefix "p", team suffix "t", userId
            // 7 and teamId 9 give "p/t?fid=7&tid=9".
            string result = $"{Configurations.general.friendInviteLinkPrefix}/" + (team != null ? $"{Configurations.general.teamInviteLinkSuffix}" : $"{Configurations.general.friendInviteLinkSuffix}") + $"?fid={MainUser.Instance.GetUserState().userId}";

            if (team != null)
            {
                result += $"&tid={team.teamId}";
            }

            return result;
        }


        public static void ShowInvitePopup(string teamId = null)
        {
            // GoToPlace returns the popup's object, which must carry a PopupInviteFriends
            // component for SetShareMode to be reached.
            var popupInvite = AppManager.Instance.flow.GoToPlace(AppPlace.PopupInviteFriends).GetComponent<PopupInviteFriends>();
            popupInvite.SetShareMode(teamId);
        }

    }
}
