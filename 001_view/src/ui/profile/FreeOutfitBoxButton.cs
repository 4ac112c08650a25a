/*
 * Drives the button for a timed free outfit box: it counts down to the user's next free box time
 * and switches to an "OPEN" background once that time has passed. Readiness compares
 * nextFreeOutfitBoxTime + 1 with the estimated server time; Awake applies the current user state
 * once, then reacts to user state updates and countdown events. The chest icon bounces every three
 * seconds and on each click, and a click while ready disables the button for five seconds and
 * invokes onClicked.
 */
using controls;
using DG.Tweening;
using Match3Engine;
using Match3Engine.Data;
using network;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

namespace ui.profile
{
    public class FreeOutfitBoxButton : MonoBehaviour
    {
        private TMP_Text titleText;
        private TMP_Text textTime;
        private Countdown countdown;
        private float lastBounceTime;
        private Transform bgReady;
        private Button button;
        private Transform chestIconsContainer;

        /// <summary>
        /// Invoked only from a click made while the box is ready.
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
            UserState userState = MainUser.Instance.GetUserState();
            // Applies the current state once before subscribing, so the button is correct before
            // any update arrives.
            OnUserStateChanged(null, userState);
            countdown.onCountdownUpdate += OnCountdownUpdate;
            countdown.onCountdownComplete += OnCountdownComplete;
            MainUser.Instance.onUserStateUpdated += OnUserStateChanged;
        }

        private void OnDestroy()
        {
            // Removes the handler from the long-lived MainUser so updates no longer reach this
            // destroyed button.
            MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
            // Kills tweens targeted at this transform, which includes the delayed re-enable of the
            // button.
            DOTween.Kill(transform);
        }

        private void OnCountdownUpdate(int time, string timeText)
        {
            textTime.text = $"<size=34>Next in:</size>\n{timeText}";
        }

        private void OnCountdownComplete()
        {
            UpdateButton();
        }

        private void OnUserStateChanged(UserState oldState, UserState newState)
        {
            // With nextFreeOutfitBoxTime 1000 and server time 995, nextTime is 1001 and 6 seconds
            // remain, so the countdown runs toward 1001.
            int nextTime = newState.nextFreeOutfitBoxTime + 1;
            int timeRemaining = nextTime - MetaGameServerManager.Instance.EstimatedServerTime;
            UpdateButton();
            if (timeRemaining > 0)
            {
                countdown.StartCountdown(nextTime);
            }
            else
            {
                countdown.StopCounting();
            }
        }

        private void Update()
        {
            // Bounces the chest roughly every three seconds of game time.
            if (Time.time - lastBounceTime > 3f)
            {
                BouncePiggy();
                lastBounceTime = Time.time;
            }
        }

        private void UpdateButton()
        {
            if (IsReady())
            {
                bgReady.gameObject.SetActive(true);
                textTime.text = "OPEN";
            }
            else
            {
                bgReady.gameObject.SetActive(false);
            }
            UserState userState = MainUser.Instance.GetUserState();
        }

        /// <summary>
        /// Shows only the icon child whose name matches the tier's enum name and hides the others.
        /// </summary>
        private void SetChestImage(ChestTier tier)
        {
            string tierName = tier.ToString();
            foreach (Transform trans in chestIconsContainer)
            {
                trans.gameObject.SetActive(trans.name == tierName);
            }
        }

        public void BouncePiggy()
        {
            // Skips the bounce while one is running, so repeated clicks do not stack sequences.
            if (DOTween.IsTweening(chestIconsContainer))
            {
                return;
            }
            var seq = DOTween.Sequence();
            // Stretches the icon to 1.3 on X and 1.15 on Y over 0.2s and back again, a 0.4s
            // squash.
            seq.Insert(0f, chestIconsContainer.DOScaleX(1.3f, 0.2f).SetLoops(2, LoopType.Yoyo));
            seq.Insert(0f, chestIconsContainer.DOScaleY(1.15f, 0.2f).SetLoops(2, LoopType.Yoyo));
            seq.Insert(0.1f, chestIconsContainer.DOPunchRotation(new Vector3(0, 0, 10), 0.5f, 10));
            seq.Insert(0.1f, chestIconsContainer.DOLocalMoveY(-10f, 0.3f).SetEase(Ease.OutSine));
            seq.Insert(0.3f, chestIconsContainer.DOLocalMoveY(-35f, 0.3f).SetEase(Ease.OutBounce, 0.5f, 2f));
            // Targeting the container lets the IsTweening check above detect this sequence.
            seq.SetTarget(chestIconsContainer);
        }

        private void OnClick()
        {
            BouncePiggy();
            if (IsReady())
            {
                button.enabled = false;
                // Re-enables the button after five seconds; targeting the transform lets OnDestroy
                // cancel it.
                DOVirtual.DelayedCall(5f, () => button.enabled = true).SetTarget(transform);
                if (onClicked != null)
                {
                    onClicked();
                }
            }
        }

        public bool IsReady()
        {
            UserState userState = MainUser.Instance.GetUserState();
            // Ready once server time reaches the stored time plus one, matching the countdown end
            // used in OnUserStateChanged.
            return userState.nextFreeOutfitBoxTime + 1 <= MetaGameServerManager.Instance.EstimatedServerTime;
        }
    }
}
