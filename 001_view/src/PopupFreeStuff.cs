/*
 * Sets up a free-coins popup. Awake binds a rewarded-video coin button, shows it only when the
 * general configuration enables it, and puts the configured invite reward on the invite-friends
 * label. Clicking that button opens the invite popup. OnDestroy kills tweens tagged
 * "update_coin_amount".
 */
using System.Collections.Generic;

using controls;

using DG.Tweening;

using services;

using TMPro;

using ui;
using ui.screens;

using UnityEngine;
using UnityEngine.UI;

using view.effects;

public class PopupFreeStuff : ui.screens.PopupItem
{
    private RewardedVideoButton rvButton;

    public PopupFreeStuff()
    {
    }

    private void Awake()
    {
        appPlace = AppPlace.PopupFreeStuff;

        allowedPopupOnTop = new List<AppPlace>() { AppPlace.PopupCardRaffle, AppPlace.SpinWheel };

        rvButton = content.Find("Top/ButtonRV").GetComponent<RewardedVideoButton>();
        rvButton.textRewardSuffix = " FREE COINS";

        rvButton.Init(VideoRewardType.Coins, AppManager.Flow.topBar.GetCoinIconTransform().position, null);
        rvButton.gameObject.SetActive(Configurations.general.showFreeCoinsForRV);

        transform.Find("Content/Top/InviteFriendsButton/TextInvite").GetComponent<TMP_Text>().text =
            string.Format("<size=70><color=yellow><sprite name=coin>{0}</color></size>\n<color=white>INVITE  FRIENDS </color>", Configurations.general.friendJoinedCoinReward);

        transform.Find("Content/Top/InviteFriendsButton").GetComponent<Button>().onClick.AddListener(() =>
        {
            PopupInviteFriends.ShowInvitePopup(null);
        });
    }

    public override Tween Enter()
    {
        // This runs on every Enter rather than only in Awake, which runs once per instance. That
        // way the button state is refreshed each time the popup is shown again.
        rvButton.RecheckState();
        return base.Enter();
    }


    void OnDestroy()
    {
        // Killing by string id stops every tween with that id, not only tweens started by this
        // popup.
        DOTween.Kill("update_coin_amount");
    }

    protected override Transform GetBackButton()
    {
        return content.transform.Find("Logo/ButtonBack");
    }
}
