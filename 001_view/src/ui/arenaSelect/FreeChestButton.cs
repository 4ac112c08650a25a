/*
 * Runs the free chest button. When the user state holds a chest that is free or came from one of
 * four ad sources, it shows the ready background, that chest's image and OPEN, bounces every 3 s,
 * and claims the chest on click. Otherwise it counts down to the next free chest, or shows games
 * left until unlock. It refreshes from Awake and on every onUserStateUpdated event. When the
 * countdown ends it asks the server to refresh the user state, which comes back through that
 * event.
 */
using System.Linq;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;
using view.chests;

namespace ui.arenaSelect
{
    public class FreeChestButton : MonoBehaviour
    {
        private TextMeshProUGUI titleText;
        private TextMeshProUGUI textTime;
        private Countdown countdown;
        private float lastBounceTime;
        private Transform bgReady;
        private UnclaimedChestData unclaimedChest;
        private Button button;
        private Transform chestIconsContainer;
        /// <summary>
        /// Optional listener called just before a claim starts.
        /// </summary>
        public System.Action onClicked;

        private void Awake()
        {
            bgReady = transform.Find("BgReady");
            bgReady.gameObject.SetActive(false);
            titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
            chestIconsContainer = transform.Find("Icon");
            textTime = transform.Find("TextTime").GetComponent<TextMeshProUGUI>();
            countdown = GetComponent<Countdown>();
            button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);

            var userState = controls.MainUser.Instance.GetUserState();
            // The first refresh runs before subscribing, so the current state shows without
            // waiting for an update.
            OnUserStateChanged(null, userState);
            countdown.onCountdownUpdate += OnCountdownUpdate;
            countdown.onCountdownComplete += OnCountdownComplete;
            controls.MainUser.Instance.onUserStateUpdated += OnUserStateChanged;
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the singleton's event from calling this destroyed button; DOKill
            // also ends the 5 s re-enable call targeted at transform.
            controls.MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
            transform.DOKill();
        }

        private void OnCountdownUpdate(int time, string timeText)
        {
            textTime.text = $"<size=34>Next in:</size>\n{timeText}";
        }

        private void OnCountdownComplete()
        {
            MetaGameServerManager.Instance.RefreshUserState();
        }

        private void OnUserStateChanged(UserState oldState, UserState newState)
        {
            // The next free chest time is last claim plus cooldown plus 1, in
            // EstimatedServerTime's units. E.g. a claim at 1000 with cooldown 3600 gives 4601, and
            // at server time 4000 remindSeconds is 601, so the countdown runs.
            var remindTicks = newState.lastFreeChestClaimed +
                              controls.Configurations.general.freeChestCooldown + 1;
            var remindSeconds =
                remindTicks - MetaGameServerManager.Instance.EstimatedServerTime;
            // UpdateButton reads the user state from MainUser, not from newState.
            UpdateButton();

            // The countdown runs only while the cooldown is pending and no chest is ready;
            // otherwise it stops, so a ready chest's OPEN text stays.
            if (remindSeconds > 0 && unclaimedChest == null)
            {
                titleText.text = "Free Box";
                countdown.StartCountdown(remindTicks);
            }
            else
            {
                countdown.StopCounting();
            }
        }

        private void Update()
        {
            if (unclaimedChest != null && Time.time - lastBounceTime > 3f)
            {
                BouncePiggy();
                lastBounceTime = Time.time;
            }
        }

        private void UpdateButton()
        {
            var userState = controls.MainUser.Instance.GetUserState();

            // If chests is null, unclaimedChest keeps its earlier value.
            if (userState.chests != null)
            {
                unclaimedChest = userState.chests.FirstOrDefault(chest => chest.free ||
                                                                          chest.source ==
                                                                          ChestSource.RealAdWatch ||
                                                                          chest.source == ChestSource.PaidAdWatch ||
                                                                          chest.source ==
                                                                          ChestSource.V3VideoAdReward ||
                                                                          chest.source ==
                                                                          ChestSource.V3DailyBonusVideoReward);
            }

            bgReady.gameObject.SetActive(unclaimedChest != null);

            if (unclaimedChest != null)
            {
                // Free and real-ad chests get the generic title; other ad chests show their tier
                // name from the config.
                if (unclaimedChest.source == ChestSource.RealAdWatch || unclaimedChest.free)
                {
                    titleText.text = "Free Box";
                }
                else
                {
                    titleText.text = controls.Configurations.GetChestTierModel(unclaimedChest.tier).name;
                }

                textTime.text = "OPEN";
            }
            else if (userState.lastFreeChestClaimed == 0)
            {
                titleText.text = "Free Box";
                // For a user who has never claimed, games left = required minus played; e.g. 5
                // required and 3 played gives "Unlocks in 2 games", and exactly 1 left drops the
                // "s".
                var gamesLeft = controls.Configurations.general.gamesToUnlockFreeChest - controls.MainUser.TotalGamesPlayed;
                textTime.text = $"Unlocks in {Mathf.Max(1,gamesLeft)} game{(gamesLeft==1?string.Empty:"s")}";
            }

            // Without a ready chest, the Basic image is shown.
            SetChestImage(unclaimedChest == null ? ChestTier.Basic : unclaimedChest.tier);
        }

        private void SetChestImage(ChestTier tier)
        {
            var tierName = tier.ToString();
            foreach (Transform child in chestIconsContainer)
            {
                // Icon children are matched by name against the enum name, and only a matching
                // child stays active.
                child.gameObject.SetActive(child.name == tierName);
            }
        }

        public void BouncePiggy()
        {
            if (DOTween.IsTweening(chestIconsContainer))
            {
                return;
            }

            var piggySequence = DOTween.Sequence();

            // The same bounce shape as the claim button, but with fixed heights: it rises to local
            // Y -10, then falls to -35 with a bounce, ending at 0.6 s.
            piggySequence.Insert(0, chestIconsContainer.DOScaleX(1.3f, 0.2f).SetLoops(2, LoopType.Yoyo));
            piggySequence.Insert(0, chestIconsContainer.DOScaleY(1.15f, 0.2f).SetLoops(2, LoopType.Yoyo));
            piggySequence.Insert(0.1f, chestIconsContainer.DOPunchRotation(new Vector3(0, 0, 10), 0.5f));
            piggySequence.Insert(0.1f,
                chestIconsContainer.DOLocalMoveY(-10, 0.3f).SetEase(Ease.OutSine));
            piggySequence.Insert(0.3f,
                chestIconsContainer.DOLocalMoveY(-35, 0.3f).SetEase(Ease.OutBounce, 0.5f, 2f));

            piggySequence.SetTarget(chestIconsContainer);
        }

        private void OnClick()
        {
            BouncePiggy();

            var userState = controls.MainUser.Instance.GetUserState();
            if (unclaimedChest != null)
            {
                // The button is locked for 5 s to block repeat claims. The chest is then claimed
                // by id when it has one, otherwise by tier.
                button.enabled = false;
                DOVirtual.DelayedCall(5f, () =>
                {
                    button.enabled = true;
                }).SetTarget(transform);
                if(onClicked != null)
                {
                    onClicked();
                }
                if (unclaimedChest.id != null)
                {
                    ChestOpenView.ClaimChest(unclaimedChest.id, null, false);
                }
                else
                {
                    ChestOpenView.ClaimChest(null, unclaimedChest.tier, false);
                }
            }
        }
    }
}
