/*
 * Shows a weekend tournament entry with a countdown to its opening, the user's ticket count and a
 * trophy lock for users below the required trophies. Awake caches child objects by name, so Init
 * must run after it. When the countdown ends, the item hides itself and runs the caller's
 * callback.
 */
using controls;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;


namespace view.tournaments
{
    public class TournamentWeekendMinimalItem : MonoBehaviour
    {
        private Countdown countdown;
        private TMP_Text countdownText;

        private TMP_Text ticketCount;
        private Transform tickets;

        private float timeSinceLastUpdate;

        private System.Action onCountdownCompleteCallback;

        private Transform trophyLock;

        void Awake()
        {
            transform.Find("InfoButton").GetComponent<Button>().onClick.AddListener(OnGetInfoClicked);

            countdownText = transform.Find("CountdownText").GetComponent<TMP_Text>();
            tickets = transform.Find("Tickets");
            ticketCount = tickets.GetComponentInChildren<TMP_Text>();
            trophyLock = transform.Find("TrophyLock");
        }

        public void Init(int targetTime, System.Action onCountdownCompleteCallback)
        {
            this.onCountdownCompleteCallback = onCountdownCompleteCallback;

            // The Countdown component is added on the first Init only and reused by later calls.
            if (countdown == null)
            {
                countdown = gameObject.AddComponent<utils.Countdown>();
            }

            // The update handler is replaced by assignment, while the completion handler is
            // removed before being added, so repeated Init calls leave a single subscription.
            countdown.onCountdownUpdate = OnCountdownUpdate;
            countdown.onCountdownComplete -= OnCountdownComplete;
            countdown.onCountdownComplete += OnCountdownComplete;

            countdown.StartCountdown(targetTime);

            ticketCount.text = MainUser.Instance.GetTournamentTickets(Match3Engine.Models.RarityTier.Hosting).ToString();

            var minimalValue = Configurations.general.tournaments.Find(eventModel => eventModel.id == "weekend_32");
            var userState = MainUser.Instance.GetUserState();

            // Lock and countdown/tickets exclude each other: with minTrophies 100, a user at 99
            // sees only the lock, and one at 100 sees the countdown and tickets.
            trophyLock.gameObject.SetActive(userState.trophies < minimalValue.minTrophies);
            countdownText.gameObject.SetActive(userState.trophies >= minimalValue.minTrophies);
            tickets.gameObject.SetActive(userState.trophies >= minimalValue.minTrophies);
        }

        private void OnCountdownUpdate(int timeLeft, string text)
        {
            // The text supplied by Countdown is ignored; the label is rebuilt from the remaining
            // seconds.
            countdownText.text = $"Opens in {Helpers.SecondsToTimerString4(timeLeft)}";
        }

        private void OnCountdownComplete()
        {
            // The item is deactivated before the callback runs, so the callback sees it already
            // hidden.
            gameObject.SetActive(false);
            onCountdownCompleteCallback?.Invoke();
        }

        private void OnGetInfoClicked()
        {
            AppManager.Flow.GoToPopup(services.AppPlace.PopupWeekendTournamentInfo);
        }
    }
}
