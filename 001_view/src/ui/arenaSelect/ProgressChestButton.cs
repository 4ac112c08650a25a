/*
 * Shows a star-prize chest button that moves between three states taken from the user state:
 * locked until enough games are played, counting down a cooldown, and filling a progress bar
 * toward a target. Awake finds the child objects and applies the current state. It then subscribes
 * to user-state updates and to the countdown's events. OnUserStateChanged picks the state and
 * calls UpdateBar, which redraws the bar. The fields amount, total and isChestLocked carry state
 * between these calls. When the counter reaches its target, a click opens a card raffle popup and
 * sends the chosen card to the server.
 */
using System;
using System.Linq;
using controls;
using DG.Tweening;
using DG.Tweening.Core;
using Match3Engine.Data;
using network;
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace ui.arenaSelect
{
    public class ProgressChestButton : MonoBehaviour
    {
        Button button;

        Image barFill;
        TMP_Text barText;
        Image bgReady;
        public Action onClicked;

        Transform tooltip;

        public Transform starIcon;
        TextMeshProUGUI textTime;
        TextMeshProUGUI textTitle;
        Countdown countdown;
        Transform gauge;
        /// <summary>
        /// Last value drawn on the bar: the start point of the animated count, and what
        /// PlayTransitionToFull compares with total.
        /// </summary>
        public int amount;
        Image bg;
        int total = 100;
        float lastBounceTime;
        /// <summary>
        /// True while the games-to-unlock layout is shown, so that the next state change forces a
        /// bar redraw.
        /// </summary>
        bool isChestLocked;
        Transform iconContainer;
        /// <summary>
        /// Resting height of the icon, so that BounceChest always lands back on it.
        /// </summary>
        float iconY;
        
        void Awake()
        {
            button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);
            bg = GetComponent<Image>();
            bgReady = transform.Find("BgReady").GetComponent<Image>();
            bgReady.gameObject.SetActive(false);
            gauge = transform.Find("Gauge");
            barFill = gauge.Find("Fill").GetComponent<Image>();
            barText = gauge.Find("TextCount").GetComponent<TMP_Text>();
            starIcon = gauge.Find("StarIcon");
            tooltip = transform.Find("ToolTip");
            tooltip.localScale = Vector3.zero;
            tooltip.gameObject.SetActive(false);
            bgReady.gameObject.SetActive(false);
            iconContainer = transform.Find("Icon");
            iconY = iconContainer.localPosition.y;
            textTime = transform.Find("TextTime").GetComponent<TextMeshProUGUI>();
            textTitle = transform.Find("Title").GetComponent<TextMeshProUGUI>();
            countdown = GetComponent<Countdown>();
            countdown.onCountdownUpdate += OnCountdownUpdate;
            countdown.onCountdownComplete += OnCountdownComplete;
            // Applying the state once before subscribing makes the button correct from its first
            // frame.
            OnUserStateChanged(null, MainUser.Instance.GetUserState());
            UpdateBar(MainUser.Instance.GetUserState().currentProgressChestCounter, false);
            MainUser.Instance.onUserStateUpdated += OnUserStateChanged;
        }

        /// <summary>
        /// Chooses the layout. A time of 0 means locked, a time ahead of server time means
        /// cooldown, otherwise the bar is active. For example, with gamesToUnlockFreeChest 5 and 2
        /// games played, the text reads "Unlocks in 3 games".
        /// </summary>
        public void OnUserStateChanged(UserState oldState, UserState newState)
        {
            var time = newState.nextProgressChestTime;
            total = newState.progressChestTarget;
            
            var diff = time - MetaGameServerManager.Instance.EstimatedServerTime;

            if (time == 0)
            {
                var gamesToUnlock = Configurations.general.gamesToUnlockFreeChest - MainUser.TotalGamesPlayed;
                
                textTime.text = string.Format("Unlocks in {0} game{1}", Mathf.Max(1, gamesToUnlock), gamesToUnlock == 1 ? string.Empty : "s");
                textTitle.text = "Star Prize";
                textTime.gameObject.SetActive(true);
                gauge.gameObject.SetActive(false);
                // Dims the background to alpha 0.4; UpdateBar sets it back to 1.
                bg.color = new Color(bg.color.r, bg.color.g, bg.color.b, 0.4f);
                isChestLocked = true;
                return;
            }

            if (diff > 0)
            {
                // Redraws only when a countdown is not yet running or the chest was locked. Later
                // updates during the same countdown leave the bar alone.
                if (!countdown.IsCounting || isChestLocked)
                {
                    UpdateBar(newState.currentProgressChestCounter, false);
                }
                    
                countdown.StartCountdown(time, true);
            }
            else
            {
                textTitle.text = "Star Prize";
                // Likewise redraws only when leaving a running countdown or the locked state.
                if (countdown.IsCounting || isChestLocked)
                {
                    UpdateBar(newState.currentProgressChestCounter, false);
                }
                countdown.StopCounting();
            }
        }

        void OnDestroy()
        {
            MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
            // Stops the count tweens, which target this component. The tooltip and icon sequences
            // target their own transforms.
            DOTween.Kill(this);
        }

        void OnCountdownUpdate(int time, string timeText)
        {
            textTime.text = "Starts again in:\n" + timeText;
        }
        
        void OnCountdownComplete()
        {
            // When the cooldown ends, the bar is redrawn at 0 without animation.
            UpdateBar(0, false);
        }

        /// <summary>
        /// Returns without change while the chest is locked (time 0). Otherwise it clears the lock,
        /// restores full background alpha and swaps between the timer and the gauge. The amount is
        /// clamped to total. For example, 120 with a total of 100 becomes 100, so the bar shows
        /// "COLLECT" and a fill of 1.
        /// </summary>
        public void UpdateBar(int newAmount, bool animate = true)
        {
            var nextProgressChestTime = MainUser.Instance.GetUserState().nextProgressChestTime;
            if (nextProgressChestTime == 0)
            {
                return;
            }
            
            isChestLocked = false;
            bg.color = new Color(bg.color.r, bg.color.g, bg.color.b, 1f);
            var diff = nextProgressChestTime - MetaGameServerManager.Instance.EstimatedServerTime;
            
            if (diff > 0)
            {
                textTime.gameObject.SetActive(true);
                gauge.gameObject.SetActive(false);
                barText.text = "COLLECT";
            }
            else
            {
                textTime.gameObject.SetActive(false);
                gauge.gameObject.SetActive(true);
            }

            newAmount = Mathf.Min(newAmount, total);

            if (animate)
            {
                // Counts from the previous amount to the new one over 0.4 s, writing "x/total". On
                // completion it calls PlayTransitionToFull, which does nothing unless the bar is
                // full.
                DOTween.To(value =>
                {
                    barText.text = string.Format("{0}/{1}", (int) value, total);
                }, amount, newAmount, 0.4f).OnComplete(PlayTransitionToFull).SetTarget(this);
            }
            else
            {
                if (newAmount == total)
                {
                    bgReady.gameObject.SetActive(true);
                    barText.text = "COLLECT";
                }
                else
                {
                    barText.text = string.Format("{0}/{1}", newAmount, total);
                    bgReady.gameObject.SetActive(false);
                }

            }

            // Set at once rather than at the tween's end, so PlayTransitionToFull sees the new
            // value.
            amount = newAmount;
            // For example, 30 of 100 gives a fill of 0.3.
            float fillAmount = (float) amount / total;
            barFill.DOFillAmount(fillAmount, 0.4f);
        }

        void ShowTooltip()
        {
            // Ignores the request while the tooltip is still animating, so it is not restarted
            // halfway.
            if (!DOTween.IsTweening(tooltip))
            {
                var textTooltip = tooltip.GetComponentInChildren<TMP_Text>();
                if (MainUser.Instance.GetUserState().nextProgressChestTime > MetaGameServerManager.Instance.EstimatedServerTime)
                {
                    textTooltip.text = string.Format("Can't collect <sprite name=star> until Star Prize restarts");
                }
                else
                {
                    textTooltip.text = string.Format("Collect {0} <sprite name=star> to unlock", total);
                }
                
                tooltip.gameObject.SetActive(true);
                tooltip.localScale = Vector3.zero;
                // Grows over 0.3 s, holds for 2 s, shrinks over 0.3 s, then hides, about 2.6 s in
                // all.
                var sequence = DOTween.Sequence();
                sequence.Append(tooltip.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack));
                sequence.AppendInterval(2f);
                sequence.Append(tooltip.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack));
                sequence.AppendCallback(() => { 
                    tooltip.gameObject.SetActive(false);
                    tooltip.localScale = Vector3.zero;
                });
                sequence.SetTarget(tooltip);
            }
        }

        void OnClick()
        {
            BounceChest();

            var userState = MainUser.Instance.GetUserState();
            
            // Uses the stored user state, not the drawn amount, to decide whether the prize is
            // ready.
            if (userState.currentProgressChestCounter >= userState.progressChestTarget)
            {
                // Stays disabled until the server's claim callback turns it back on, blocking a
                // second popup.
                button.enabled = false;
                var popup = AppManager.Flow.GoToPlace(AppPlace.PopupCardRaffle).GetComponent<PopupCardRaffle>();

                var cardInfos = userState.progressChestPrizeItems.Select(prizeData => new CardInfo(prizeData)
                {
                    backCardColor = CardColor.Blue
                }).ToList();

                // The first claim gets no reshuffles; later claims get the configured maximum.
                var boostersRaffleShuffles = userState.stats.starPrizesClaimed == 0
                    ? 0
                    : Configurations.general.maxBoosterRaffleReshuffles;
                
                // The key includes nextProgressChestTime, so each chest cycle gets its own key.
                popup.Init(cardInfos, boostersRaffleShuffles, "ProgressChestPrize_"+userState.nextProgressChestTime,
                    userState.progressChestPrizeCumFreq, true);

                popup.onClaim = cardInfo =>
                {
                    MetaGameServerManager.Instance.ClaimProgressChestPrize(cardInfo, (result) =>
                    {
                        popup.Close();
                        button.enabled = true;
                    });
                };
                return;
            }
            
            // When not full, a click shows the tooltip only if a chest time exists. In the locked
            // state the click only bounces.
            var time = userState.nextProgressChestTime;
            if (time > 0)
            {
                ShowTooltip();
            }
        }

        /// <summary>
        /// Runs at the end of the animated count, but only when the bar reached total.
        /// </summary>
        public void PlayTransitionToFull()
        {
            if (amount == total)
            {
                barText.text = "OPEN";
                bgReady.gameObject.SetActive(true);
                transform.DOPunchScale(Vector3.one * 0.1f, 0.6f);
                var partiEffects = transform.Find("FilledUpEffect").GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem partiEffect in partiEffects)
                {
                    partiEffect.Play();
                }

                var chestIcon = transform.Find("ChestIcon");
                
                var sequence = DOTween.Sequence();
                sequence.Insert(0, chestIcon.DOPunchRotation(new Vector3(0,0,10), 0.5f));
                // The chest rises to local y 40. At 0.2 s, before the rise ends, it starts
                // dropping to 10 with a bounce. These are absolute heights, unlike BounceChest,
                // which uses iconY.
                sequence.Insert(0, chestIcon.DOLocalMoveY(40, 0.3f).SetEase(Ease.OutSine));
                sequence.Insert(0.2f, chestIcon.DOLocalMoveY(10, 0.3f).SetEase(Ease.OutBounce, 0.5f, 2));
                sequence.SetTarget(chestIcon);
                
                SoundsManager.PlaySound(SFX.SFX_STAR_CHEST_FILLED_UP);
            }
        }

        public void PlayPostFillParticleEffect()
        {
            // Plays a particle system found by path under the gauge.
            var partiEffect = transform.Find("Gauge/PostFillExplosion").GetComponent<ParticleSystem>();
            partiEffect.Play();
        }

        public void BounceChest()
        {
            // Skips the call if the icon is already animating, so clicks and Update do not stack
            // bounces.
            if (DOTween.IsTweening(iconContainer))
            {
                return;
            }

            var sequence = DOTween.Sequence();
            
            // Two yoyo loops stretch the icon to 1.3 × 1.15 and back over 0.4 s.
            sequence.Insert(0, iconContainer.DOScaleX(1.3f, 0.2f).SetLoops(2, LoopType.Yoyo));
            sequence.Insert(0, iconContainer.DOScaleY(1.15f, 0.2f).SetLoops(2, LoopType.Yoyo));
            
            sequence.Insert(0.1f, iconContainer.DOPunchRotation(new Vector3(0, 0, 10), 0.5f));
            // Rises 30 above the resting height from 0.1 s, then falls back from 0.3 s with a
            // bounce.
            sequence.Insert(0.1f, iconContainer.DOLocalMoveY(iconY + 30, 0.3f).SetEase(Ease.OutSine));
            sequence.Insert(0.3f, iconContainer.DOLocalMoveY(iconY, 0.3f).SetEase(Ease.OutBounce, 0.5f, 2));
            
            sequence.SetTarget(iconContainer);
        }

        void Update()
        {
            // While the prize is ready, bounces the chest at most once every 3 seconds as a
            // reminder.
            var userState = MainUser.Instance.GetUserState();
            
            if (userState.currentProgressChestCounter >= userState.progressChestTarget && Time.time - lastBounceTime > 3f)
            {
                BounceChest();
                lastBounceTime = Time.time;
            }
        }

        /// <summary>
        /// Same check as ShowTooltip: true while the chest's restart time is still ahead of server
        /// time.
        /// </summary>
        public bool IsInCooldown
        {
            get { return MainUser.Instance.GetUserState().nextProgressChestTime > MetaGameServerManager.Instance.EstimatedServerTime; }
        }
        
    }
}
