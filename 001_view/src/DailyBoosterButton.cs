/*
 * Shows the daily coins button, which is either claimable now or disabled with a live timer.
 * Availability comes from the static IsAvailable, which compares the user's next daily coins time
 * with the estimated server time. UpdateButtonState redraws everything and runs on Awake, on every
 * user state change, on every countdown tick and on countdown completion. Clicking while available
 * opens a card raffle popup built from the user's daily coin options, and the claimed amount is
 * sent to the server before the popup closes.
 */
using controls;
using Match3Engine;
using Match3Engine.Data;
using network;
using System.Collections.Generic;
using TMPro;
using ui;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;

public class DailyBoosterButton : MonoBehaviour
{
    Button button;
    RewardedVideoButton rvButton;
    TMP_Text buttonText;
    Countdown countdown;

    Transform buttonEnabled;
    Transform buttonDisabled;

    /// <summary>
    /// Subscribes to the sibling Countdown and to the user singleton, finds the named children, and
    /// sets up the rewarded video button before drawing the first state.
    /// </summary>
    void Awake()
    {
        countdown = GetComponent<Countdown>();
        countdown.onCountdownUpdate += OnCountdownUpdate;
        countdown.onCountdownComplete += UpdateButtonState;

        button = GetComponent<Button>();
        buttonText = transform.Find("TitleText").GetComponent<TMP_Text>();
        button.onClick.AddListener(OnButtonClicked);

        MainUser.Instance.onUserStateUpdated += OnUserStateChanged;


        buttonEnabled = transform.Find("ButtonEnabled");
        buttonDisabled = transform.Find("ButtonDisabled");

        rvButton = transform.Find("ButtonRV").GetComponent<RewardedVideoButton>();
        rvButton.Init(services.VideoRewardType.SkipDailyBoosterWait, transform.position, null);
        rvButton.Callback = OnRvClicked;

        UpdateButtonState();
    }

    /// <summary>
    /// Only the user singleton subscription is removed here, since it outlives this object.
    /// </summary>
    void OnDestroy()
    {
        MainUser.Instance.onUserStateUpdated -= OnUserStateChanged;
    }

    void OnUserStateChanged(UserState oldState, UserState newState) 
    {
        UpdateButtonState();
    }


    void UpdateButtonState()
    {
        var userState = MainUser.Instance.GetUserState();

        buttonEnabled.gameObject.SetActive(IsAvailable);
        buttonDisabled.gameObject.SetActive(!IsAvailable);

        if (IsAvailable)
        {
            button.interactable = true;
            buttonText.text = "GET";
        }
        else
        {
            button.interactable = false;
            // Without this guard, each countdown tick would call StartCountdown again, because
            // ticks call back into this method.
            if (!countdown.IsCounting)
            {
                countdown.StartCountdown(userState.nextDailyCoinsTime, false);
            }
            // Remaining seconds are the next claim time minus server time: with next time 1000 and
            // server time 940, the timer string is built from 60.
            buttonText.text = $"<size=50>Available in {Helpers.SecondsToTimerString4(userState.nextDailyCoinsTime - MetaGameServerManager.Instance.EstimatedServerTime, false)}</size>";
        }

        // The skip-by-video button appears only while the claim is locked and the user's skip
        // count is still below the configured cap.
        rvButton.gameObject.SetActive(userState.stats.dailyBoosterSkipCount < Configurations.general.adsDailyBoosterSkipCap && !IsAvailable);
    }

    void OnCountdownUpdate(int timeLeft, string timeLeftString) 
    {
        UpdateButtonState();
    }

    void OnButtonClicked()
    {
        var userState = MainUser.Instance.GetUserState();

        var cards = new List<CardInfo>();
        // One blue coins card is made for each configured option, in the stored order.
        foreach (var coinOption in userState.dailyCoinsOptions) 
        { 
            CardInfo ci = new CardInfo();
            ci.prizeType = PrizeType.Coins;
            ci.cardColor = CardColor.Blue;
            ci.coinsAmount = coinOption;
            cards.Add(ci);
        }

        var popup = AppManager.Flow.GoToPlace(services.AppPlace.PopupCardRaffle).GetComponent<PopupCardRaffle>();
        // The raffle key joins "DailyCoins_" with the next claim time, so each daily period gets
        // its own key.
        popup.Init(cards, Configurations.general.maxCoinsRaffleReshuffles, "DailyCoins_" + userState.nextDailyCoinsTime.ToString(), Configurations.general.dailyCoinsCumFreq); 

        popup.onClaim = (CardInfo coinsCardInfo) =>
        {
            // The popup stays open until the server call answers, and closes in its callback.
            MetaGameServerManager.Instance.ClaimDailyCoins(coinsCardInfo.coinsAmount, r =>
            {
                popup.Close();
            });   
        };
    }

    public static bool IsAvailable
    {
        get
        {
            var userState = MainUser.Instance.GetUserState();
            // A claim time equal to the server time already counts as available.
            return userState.nextDailyCoinsTime <= MetaGameServerManager.Instance.EstimatedServerTime;
        }
    }

    void OnRvClicked(bool success) 
    {
        Debug.Log("OnRvClicked");
        // A failed or skipped video leaves the button as it is.
        if (success) 
        {
            UpdateButtonState();
        }
    }
}
