/*
 * Drives the spin-wheel button on the arena select screen. It caches the last seen spin time and
 * spin balance from the main user's state and refreshes the badge only when either of them
 * changes. A Countdown component on the same object feeds the time label. A per-frame check
 * replays a short wheel-spin animation while spins are available. Clicking the button opens the
 * spin wheel place.
 */
using controls;
using DG.Tweening;
using Match3Engine.Data;
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace ui.arenaSelect
{
    public class SpinButton : MonoBehaviour
    {
        NotificationBadge badge;
        Transform timeBackground;
        Transform wheelOnlyImage;
        TextMeshProUGUI textTime;
        Countdown countdown;
        int lastSpinBalance;
        int lastSpinTime;
        float lastAnimationTime;
        
        int RemainingTime
        {
            get
            {
                var userState = MainUser.Instance.GetUserState();
                var nextSpinTime = userState.lastSpinTime + (int) (Configurations.general.wheelSpinCooldown * 3600);
                return nextSpinTime - network.MetaGameServerManager.Instance.EstimatedServerTime;
            }
        }
        
        void Awake()
        {
            badge = transform.Find("ImageNotification").GetComponent<NotificationBadge>();
            timeBackground = transform.Find("TimeBackground");
            textTime = timeBackground.Find ("TextTime").GetComponent<TextMeshProUGUI>();
            wheelOnlyImage = transform.Find("WheelOnly");
            
            // The time label starts hidden; nothing in this class shows it again.
            timeBackground.gameObject.SetActive(false);
            countdown = GetComponent<Countdown>();
            countdown.onCountdownUpdate += OnFreeCoinsCountdownUpdate;
            countdown.onCountdownComplete += OnFreeCoinsCountdownComplete;

            var userState = MainUser.Instance.GetUserState();

            // Subscribes before the first manual call so that later state changes are not missed.
            // If the user's lastSpinTime and spin balance are both 0, this first call matches the
            // zero-initialized cache and returns early, so UpdateButton does not run.
            MainUser.Instance.onUserStateUpdated += OnUserStateChanged;
            OnUserStateChanged(null, userState);
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        void OnDestroy()
        {
            // The user singleton outlives this button, so the handler must be removed here or it
            // would keep firing on a destroyed object.
            MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
        }

        void OnFreeCoinsCountdownUpdate(int time, string timeText)
        {
            textTime.text = timeText;
        }
        
        void OnFreeCoinsCountdownComplete()
        {
            UpdateButton();
        }

        /// <summary>
        /// The old state is ignored; the method only compares against the cached values.
        /// </summary>
        void OnUserStateChanged(UserState oldState, UserState newState)
        {
            if (lastSpinTime == newState.lastSpinTime && lastSpinBalance == MainUser.Instance.GetSpinBalance())
            {
                return;
            }
            
            lastSpinTime = newState.lastSpinTime;
            lastSpinBalance = MainUser.Instance.GetSpinBalance();
            
            UpdateButton();
        }

        void UpdateButton()
        {
            // A pending wheel counts as one extra spin. For example, a pending wheel plus 2 spins
            // in the balance gives 3. The Update loop uses only the cached balance, so a pending
            // wheel alone does not trigger the animation.
            var balance = (MainUser.IsPendingWheel ? 1 : 0) + MainUser.Instance.GetSpinBalance();
            var freeSpin = balance > 0;
            
            badge.NotificationCount = balance;
            // When the balance is zero, the label is left as it is, so it keeps whatever text the
            // countdown last wrote.
            if (freeSpin)
            {
                textTime.text = "FREE";
            }
        }
        
        void OnClick()
        {
            CommonAnimations.DOButtonBump(transform);
            AppManager.Flow.GoToPlace(AppPlace.SpinWheel);
        }

        void Update()
        {
            // This replays the animation roughly every 3 seconds of game time while the cached
            // balance is positive.
            if (lastSpinBalance > 0 && Time.time - lastAnimationTime > 3f)
            {
                SpinAnimation();
                lastAnimationTime = Time.time;
            }
        }

        public void SpinAnimation()
        {
            wheelOnlyImage.gameObject.SetActive(true);
            // Resetting the angle first means each run starts from the same pose: two full turns
            // relative to zero, over 1 second, after which the image is hidden again.
            wheelOnlyImage.localEulerAngles = Vector3.zero;
            wheelOnlyImage.DORotate(new Vector3(0,0,720), 1f, RotateMode.Fast).SetRelative(true).SetEase(Ease.InOutBack).OnComplete(() =>
            {
                wheelOnlyImage.gameObject.SetActive(false);
            });
        }
        
    }
}
