/*
 * Wires the Facebook invite button: Awake labels it with the configured per-friend coin reward,
 * shortened by ShortenNumberToString, and each click opens the Facebook app-invite dialog and
 * reports an "fb_invite_sent" event to the meta-game server.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;
using utils.facebook;

namespace ui.friends
{
    public class FriendsInvitePanel : MonoBehaviour
    {
        private Button fbInviteButton;

        private void Awake()
        {
            fbInviteButton = transform.Find("ButtonInviteFB").GetComponent<Button>();
            fbInviteButton.onClick.AddListener(OnFbInviteClick);

            fbInviteButton.GetComponentInChildren<TMP_Text>().text = $"<color=#ffe144><sprite name=coin>{controls.Configurations.general.friendJoinedCoinReward.ShortenNumberToString(0)} for every friend that joins!</color>";
        }

        private void OnFbInviteClick()
        {
            FBManager.InvitePanelAppInvite(null);
            Singleton<network.MetaGameServerManager>.Instance.ReportEvent("fb_invite_sent");
        }
    }
}
