/*
 * Sets up a Facebook-related menu button from its inspector-set type. Awake writes the configured
 * coin reward into the prize text and attaches the matching click handler. Start runs a 1.2 s
 * shine on the reflect child every 6 s after a 2 s delay. Clicking Like claims the reward, opens
 * the page and hides the button; Connect runs the Facebook login; Invite opens the invite popup.
 */
using utils.facebook;
using Match3Engine.Data;
using network;
using ui.screens;
using DG.Tweening;
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ui.arenaSelect
{
    public class FBMenuButton : MonoBehaviour
    {
        public enum FBButtonType
        {
            None,
            Like,
            Connect,
            Invite
        }

        /// <summary>
        /// Set in the inspector. None leaves the prize text unchanged and attaches no click
        /// handler.
        /// </summary>
        public FBButtonType type;

        /// <summary>
        /// Invoked after a Like click and after a successful Connect without a null check, so a
        /// listener must be set before those clicks.
        /// </summary>
        public System.Action clicked;

        const string FB_URL = "https://facebook.com/0000000000000000/";

        private bool toggle;
        private TextMeshProUGUI textPrize;
        private _2dxFX_Shiny_Reflect reflect;

        private void Awake()
        {
            textPrize = transform.Find("TextPrize").GetComponent<TextMeshProUGUI>();
            switch (type)
            {
                case FBButtonType.Like:
                    textPrize.text = $"<sprite name=large_coin>{controls.Configurations.general.fbLikeCoinReward}";
                    GetComponent<Button>().onClick.AddListener(OnFBLikeClicked);
                    break;
                case FBButtonType.Connect:
                    textPrize.text = $"<sprite name=large_coin>{controls.Configurations.general.fbConnectCoinReward}";
                    GetComponent<Button>().onClick.AddListener(OnFBConnectClicked);
                    break;
                case FBButtonType.Invite:
                    textPrize.text = $"{controls.Configurations.general.friendJoinedCoinReward}";
                    GetComponent<Button>().onClick.AddListener(OnFBInviteClicked);
                    break;
            }

            reflect = GetComponentInChildren<_2dxFX_Shiny_Reflect>(true);
            // The shine object starts hidden; each ShineReflect tween shows it only while it runs.
            reflect.gameObject.SetActive(false);
        }

        private void Start()
        {
            // First shine after 2 s, then every 6 s; a 1.2 s tween ends before the next one
            // starts.
            InvokeRepeating(nameof(ShineReflect), 2, 6);
        }

        private void OnDestroy()
        {
            // Both the tweens targeting this component and the repeating invoke are stopped.
            DOTween.Kill(this);
            CancelInvoke();
        }

        public void ToggleButton(bool toggle, bool isForce = false)
        {
            this.toggle = toggle;
            gameObject.SetActive(toggle);
        }

        private void OnFBLikeClicked()
        {
            MetaGameServerManager.Instance.ClaimFbLikeReward();
            Application.OpenURL(FB_URL);
            gameObject.SetActive(false);

            var userState = controls.MainUser.Instance.GetUserState();
            // likeState -1 is saved locally right after the claim request and page open.
            userState.likeState = -1;
            controls.MainUser.Instance.SetUserState(userState);
            clicked();
        }

        private void OnFBConnectClicked()
        {
            FBManager.ConnectToFacebook((result) =>
            {
                if (result)
                {
                    clicked();
                }
            });
        }

        private void OnFBInviteClicked()
        {
            screens.PopupInviteFriends.ShowInvitePopup(null);
        }

        void ShineReflect()
        {
            DOTween.To(value =>
                {
                    reflect.Light = value;
                }, 0, 1f, 1.2f)
                .SetEase(Ease.OutSine)
                .OnStart(() =>
                {
                    reflect.gameObject.SetActive(true);
                })
                .OnComplete(() =>
                {
                    reflect.gameObject.SetActive(false);
                })
                .SetTarget(this);
        }
    }
}
