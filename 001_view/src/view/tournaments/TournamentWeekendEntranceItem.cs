/*
 * Drives a weekend tournament entry card that alternates between an open state (prizes plus a play
 * button paid with a ticket or coins) and a closed state (cooldown countdown plus a notify-me
 * toggle). The open windows come from a list of configured start timestamps plus a fixed open
 * duration, compared against the estimated server time. A Countdown component counts to the next
 * boundary. When it completes, SetState rebuilds the card and restarts the countdown toward the
 * following boundary.
 */
using System;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace view.tournaments
{
    public class TournamentWeekendEntranceItem : TournamentEntranceItem
    {
        /// <summary>
        /// True when the stored notification value equals the next opening timestamp, meaning the
        /// user asked to be notified of that particular opening.
        /// </summary>
        private bool isNotificationOn;

        private utils.Countdown countdown;
        private TMP_Text countdownText;

        private Transform prizesContainer;
        private Transform cooldownContainer;

        private float timeSinceLastUpdate;


        /// <summary>
        /// The cooldown and prize containers and the countdown text are looked up here, so Init
        /// must run before SetState.
        /// </summary>
        public override void Init(TournamentEventModel tournamentModel, Action<TournamentEventModel, bool> onEnterCallback)
        {
            base.Init(tournamentModel, onEnterCallback);

            prizesContainer = transform.Find("Prizes");
            cooldownContainer = transform.Find("CooldownContainer");

            cooldownContainer.GetComponentInChildren<Button>().onClick.AddListener(OnGetInfoClicked);
            countdownText = cooldownContainer.Find("InfoText").GetComponent<TMP_Text>();

            countdown = gameObject.AddComponent<utils.Countdown>();
            countdown.onCountdownUpdate = OnCountdownUpdate;
            countdown.onCountdownComplete += OnCountdownComplete;

            StartCountdownToNextOpenOrClose();

            isNotificationOn = MainUser.Instance.GetUserState().notifyWeekendTournament == NextOpenTime();
        }

        public override void SetState()
        {
            UserState userState = MainUser.Instance.GetUserState();

            isNotificationOn = userState.notifyWeekendTournament == NextOpenTime();

            SetPrizes();

            Transform rankedPlayerCount = transform.Find("PlayerCountBg");

            rankedPlayerCount.GetComponentInChildren<TMP_Text>().text = $"<size=92>{tournamentModel.size}</size> PLAYERS";

            entryButton = transform.Find("Button").GetComponent<Button>();
            // Cleared first because SetState runs again on each countdown completion and would
            // otherwise stack listeners.
            entryButton.onClick.RemoveAllListeners();
            entryButton.onClick.AddListener(OnEnterClicked);

            // The play button and the trophy lock are mutually exclusive, based on whether the
            // user's trophies reach minTrophies.
            entryButton.gameObject.SetActive(tournamentModel.minTrophies <= MainUser.Instance.GetUserState().trophies);
            if (trophyLock != null)
            {
                trophyLock.gameObject.SetActive(tournamentModel.minTrophies > MainUser.Instance.GetUserState().trophies);
            }

            StartCountdownToNextOpenOrClose();

            bool isOpenToEnter = IsOpenToEnter();

            cooldownContainer.gameObject.SetActive(!isOpenToEnter);
            prizesContainer.gameObject.SetActive(isOpenToEnter);
            transform.Find("PrizesTitle").gameObject.SetActive(isOpenToEnter);

            var hasFreeTicket = HasFreeTicket();

            var freeTicket = entryButton.transform.Find("FreeEntry");
            var buyTicket = entryButton.transform.Find("EnterText");
            var notifyText = entryButton.transform.Find("NotifyText");

            // All three labels are hidden first, then exactly one is re-enabled by the branches
            // below.
            freeTicket.gameObject.SetActive(false);
            buyTicket.gameObject.SetActive(false);
            notifyText.gameObject.SetActive(false);

            if (isOpenToEnter)
            {
                if (hasFreeTicket)
                {
                    freeTicket.gameObject.SetActive(true);
                    int tickets = MainUser.Instance.GetTournamentTickets(RarityTier.Hosting);
                    freeTicket.Find("FreeEntry").GetComponent<TMP_Text>().text =
                        $"PLAY\n<size=34>{tickets} ticket{(tickets > 1 ? "s" : string.Empty)} left";
                }
                else
                {
                    buyTicket.GetComponentInChildren<TMP_Text>().text =
                        "<size=83>PLAY</size>\n<sprite name=coins> " + tournamentModel.coinEntryPrice;
                    buyTicket.gameObject.SetActive(true);
                }
            }
            else
            {
                notifyText.gameObject.SetActive(true);

                var tournamentTickets = notifyText.Find("Tickets");
                int tickets = MainUser.Instance.GetTournamentTickets(RarityTier.Hosting);

                if (tickets > 0)
                {
                    tournamentTickets.gameObject.SetActive(true);
                    tournamentTickets.Find("Text").GetComponent<TMP_Text>().text = tickets.ToString();
                }
                else
                {
                    tournamentTickets.gameObject.SetActive(false);
                }

                UpdateNotificationState();
            }
        }

        /// <summary>
        /// When open, the callback gets whether a free ticket is used. With no ticket and too few
        /// coins the coin shop opens with the entry price instead. When closed, the click toggles
        /// the notification both locally and on the server.
        /// </summary>
        public override void OnEnterClicked()
        {
            if (IsOpenToEnter())
            {
                if (HasFreeTicket() ||
                    MainUser.Instance.GetUserState().coinBalance >= tournamentModel.coinEntryPrice)
                {
                    onEnterCallback.Invoke(tournamentModel, HasFreeTicket());
                }
                else
                {
                    PopupCoinShop popup = AppManager.Instance.flow
                        .GoToPopup(AppPlace.PopupCoinShop).GetComponent<PopupCoinShop>();

                    popup.Init(true, tournamentModel.coinEntryPrice);
                }
            }
            else
            {
                isNotificationOn = !isNotificationOn;

                MetaGameServerManager.Instance.ToggleWeekendTournamentNotification(isNotificationOn);

                UpdateNotificationState();
            }
        }

        private void UpdateNotificationState()
        {
            Transform notifyText = entryButton.transform.Find("NotifyText");

            notifyText.GetComponent<TMP_Text>().text = $"<color={(isNotificationOn ? "green" : "white")}>notify Me";
            notifyText.Find("On").gameObject.SetActive(isNotificationOn);
            notifyText.Find("Off").gameObject.SetActive(!isNotificationOn);
        }

        /// <summary>
        /// The preformatted text argument is ignored and the label is rebuilt from the seconds
        /// left.
        /// </summary>
        private void OnCountdownUpdate(int timeLeft, string text)
        {
            countdownText.text = $"Opens in {utils.Helpers.SecondsToTimerString4(timeLeft)}";
        }

        private void OnCountdownComplete()
        {
            SetState();
        }

        private void OnGetInfoClicked()
        {
            AppManager.Flow.GoToPopup(AppPlace.PopupWeekendTournamentInfo);
        }

        /// <summary>
        /// Counts to the closing time while a window is open, otherwise to the next opening.
        /// </summary>
        private void StartCountdownToNextOpenOrClose()
        {
            if (IsOpenToEnter())
            {
                countdown.StartCountdown(WindowClosingTime());
            }
            else
            {
                countdown.StartCountdown(NextOpenTime());
            }
        }

        private void OnDestroy()
        {
            countdown.StopCounting();
        }

        /// <summary>
        /// With timestamps [1000, 5000] and duration 600, server time 1200 closes at 1600 and is
        /// open, while server time 2000 is closed until 5000.
        /// </summary>
        public static bool IsOpenToEnter()
        {
            return WindowClosingTime() > MetaGameServerManager.Instance.EstimatedServerTime;
        }

        public static int WindowClosingTime()
        {
            return PastWindowOpenTime() + Configurations.general.weekendTournamentOpenDuration;
        }

        /// <summary>
        /// Assumes ascending timestamps and returns the last one not after the server time, or 0
        /// when none is in the past or none is in the future.
        /// </summary>
        public static int PastWindowOpenTime()
        {
            var nextIndex = Configurations.general.weekendTournamentOpenTimestamps.FindIndex(i => i > MetaGameServerManager.Instance.EstimatedServerTime);

            if (nextIndex <= 0)
            {
                return 0;
            }

            return Configurations.general.weekendTournamentOpenTimestamps[nextIndex - 1];
        }

        /// <summary>
        /// Returns the first timestamp after the server time, or 0 when all timestamps are past.
        /// </summary>
        public static int NextOpenTime()
        {
            var nextIndex = Configurations.general.weekendTournamentOpenTimestamps.FindIndex(i => i > MetaGameServerManager.Instance.EstimatedServerTime);

            if (nextIndex < 0)
            {
                return 0;
            }

            return Configurations.general.weekendTournamentOpenTimestamps[nextIndex];
        }

        /// <summary>
        /// Compares the gap between the surrounding opening timestamps with a fixed threshold of
        /// 20000 in timestamp units.
        /// </summary>
        public static bool IsInWeekend()
        {
            return NextOpenTime() - PastWindowOpenTime() < 20000;
        }
    }
}
