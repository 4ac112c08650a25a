/*
 * Runs the spin-wheel popup: it builds a Wheel inside its content, fades itself in, and moves the
 * wheel through states in response to the wheel's spin-button and spin-complete events. Pressing
 * spin sends a request to the game server, and the reply sets the slot the wheel stops on; when no
 * spins are left, the same button buys the first configured spin pack instead. spinBalance is a
 * local count that is decremented as spins start and reloaded from MainUser after purchases and
 * errors. Update enforces a 10-second reply timeout and runs the countdown to the next free spin.
 */
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using TMPro;
using DG.Tweening;
using utils;
using static utils.PrefabTypes;
using services;
using network;
using UnityEngine.Events;
using ui.screens;
using controls;

public class WheelPopup : PopupItem
{
    private CanvasGroup mainCanvasGroup;
    private Transform wheelContainer;
    private Wheel wheel;
    private CoinBalanceView coinBalance;
    /// <summary>
    /// Decremented as soon as a spin starts, before the server answers, and replaced with
    /// MainUser's value after a purchase or an error.
    /// </summary>
    private int spinBalance;
    private TMP_Text spinBalanceText;
    private TMP_Text nextSpinText;
    private Transform errorMessage;
    /// <summary>
    /// Set when the server answers, whether it succeeded or not; Update reads it together with
    /// spinStartTime to raise an error after 10 s without a reply.
    /// </summary>
    private bool gotSpinResponse;
    private const string NEXT_SPIN_FORMAT = "Next spin available in {0}";
    /// <summary>
    /// Last countdown value written to nextSpinText, so the text is reformatted only when the
    /// whole-second value changes.
    /// </summary>
    private int currTimeToNextSpin;
    private float spinStartTime = 0f;
    private string spinPackId;
    /// <summary>
    /// Once spins have been bought, an empty balance leads to PurchaseCooldown instead of offering
    /// another purchase.
    /// </summary>
    private bool purchaseMade;
    
    
    private void Awake()
    {
        appPlace = AppPlace.SpinWheel;

        mainCanvasGroup = GetComponent<CanvasGroup>();

        // The wheel is parented under WheelContainer and then placed at the container's origin at
        // unit scale.
        wheel = PrefabManager.InstantiatePrefab<Wheel>(PrefabTypes.Wheel.Wheel);

        wheelContainer = content.Find("WheelContainer");
        wheel.transform.SetParent(wheelContainer);

        wheel.transform.localPosition = Vector3.zero;
        wheel.transform.localScale = Vector3.one;

        coinBalance = GetComponentInChildren<CoinBalanceView>();
        coinBalance.autoUpdate = false;

        spinBalanceText = transform.Find("Content/SpinsCounter/Text").GetComponent<TMP_Text>();
        nextSpinText = transform.Find("Content/NextSpinText").GetComponent<TMP_Text>();

        errorMessage = transform.Find("Content/ErrorMessage");
        errorMessage.gameObject.SetActive(false);
    }

    public override Tween Enter()
    {
        InitEnter();

        // Only the first spin pack is used: its id is kept for Buy, and the pack is passed to the
        // wheel together with the prize list.
        StoreItemData pack = Configurations.general.store.spinPacks[0];
        spinPackId = pack.id;
        wheel.Init(Configurations.general.wheelPrizes, pack);

        wheel.SpinButtonPressed += HandleSpinButtonPressed;
        wheel.SpinComplete += HandleSpinComplete;

        coinBalance.UpdateAmount(false, MainUser.Instance.GetUserState().coinBalance);
        UpdateSpinBalance(MainUser.Instance.GetSpinBalance());
        purchaseMade =  MainUser.Instance.GetUserState().paidSpinBalance > 0;

        // The entry state depends only on the balance: Idle when spins remain, otherwise
        // OutOfSpins, whatever purchaseMade says.
        SetState(spinBalance > 0 ? WheelState.Idle : WheelState.OutOfSpins);

        backdrop.color = Color.white;

        // Alpha starts at 0 so the sequence fades the popup in over 0.2 s; entered is raised only
        // after that fade ends.
        mainCanvasGroup.alpha = 0f;

        var seq = DOTween.Sequence().SetTarget(this);

        SoundsManager.PlaySound(SFX.SFX_ONBOARDING_BUBBLE_APPEAR, 0, 0.9f);
        seq.Append(mainCanvasGroup.DOFade(1, 0.2f));
        seq.AppendCallback(() =>
        {
            entered?.Invoke();
        });

        return seq;
    }

    private void SetState(WheelState state)
    {
        wheel.SetState(state);

        // Back navigation, including the hardware back button, is blocked while a spin, a purchase
        // or the error display is in progress, and allowed again in every other state.
        blockBack = state == WheelState.Spinning || state == WheelState.Purchasing || state == WheelState.Error;
        AppManager.Instance.allowHardwareBackButton = !blockBack;
     }
    
    private void HandleSpinButtonPressed(WheelState state)
    {
        switch (state)
        {
            // Idle: the spin is counted and the wheel starts turning at once while the server
            // request runs; the wheel learns where to stop only when HandleSpinResponse calls
            // SetTarget.
            case WheelState.Idle:
                UpdateSpinBalance(spinBalance - 1);
                SetState(WheelState.Spinning);

                gotSpinResponse = false;
                spinStartTime = Time.time;
                
                wheel.StartSpin();

                MetaGameServerManager.Instance.SpinWheel(HandleSpinResponse);
                break;
            // OutOfSpins: the button buys spinPackId; presses in any other state are ignored.
            case WheelState.OutOfSpins:
                SetState(WheelState.Purchasing);
                PurchaseHandler.Instance.Buy(spinPackId, null, OnPurchaseSuccess, OnPurchaseFailed);
                break;
        }
    }

    private void OnPurchaseSuccess(string productId, MetaGameNetworkResponse response)
    {
        UnityEngine.Debug.LogFormat("WheelPopup::OnPurchaseSuccess for " + productId);

        purchaseMade = true;

        // The balance is re-read from MainUser rather than increased by the pack size.
        UpdateSpinBalance(MainUser.Instance.GetSpinBalance());

        SetState(WheelState.Idle);
    }

    private void OnPurchaseFailed(string productId, MetaGameNetworkResponse response)
    {
        UnityEngine.Debug.LogFormat("WheelPopup::OnPurchaseFailed for " + productId);

        SetState(WheelState.OutOfSpins);
    }

    private void HandleSpinResponse(MetaGameNetworkResponse response)
    {
        // Marked first so the 10-second timeout in Update no longer applies once any reply
        // arrives, even a failed one.
        gotSpinResponse = true;

        if (response.isSuccessful )
        {
            WheelSlotModel slot = response.responseData["wheelSlotModel"].ToObject<WheelSlotModel>();
            wheel.SetTarget(slot.index, slot.prizeData.boosterType);
        }
        else
        {
           ShowError();
        }
    }

    private void HandleSpinComplete()
    {
        coinBalance.UpdateAmount(true, MainUser.Instance.GetUserState().coinBalance);

        // Example: with allowSpinsPurchaseChance 0.3 and no purchase yet, a roll of 0.5 exceeds it
        // and gives PurchaseCooldown, so the purchase offer appears only when the roll is at most
        // 0.3, about 30% of the time.
        if (spinBalance == 0)
        {
            if (purchaseMade || Random.value > Configurations.general.allowSpinsPurchaseChance)
            {
                SetState(WheelState.PurchaseCooldown);
            }
            else 
            {
                SetState(WheelState.OutOfSpins);
            }

            // Eight yoyo loops make four pulses to scale 1.7 and back after a 0.4 s delay, ending
            // at the starting scale.
            buttonBack.transform
                .DOScale(1.7f, 0.3f)
                .SetEase(Ease.OutCubic)
                .SetLoops(8, LoopType.Yoyo)
                .SetDelay(0.4f);
        }
        else
        {
            SetState(WheelState.Idle);
        }
    }

    private void UpdateSpinBalance(int spins)
    {
        spinBalance = spins;
        // Produces "1 spin", "0 spins" and "3 spins": only a count of exactly one drops the plural
        // s.
        spinBalanceText.text = string.Format("{0} spin{1}", spins, spins == 1 ? string.Empty : "s");
    }

    private void ShowError()
    {
        SetState(WheelState.Error);
        errorMessage.gameObject.SetActive(true);

        // After 3 s the message hides and the local count is replaced with MainUser's; unlike
        // HandleSpinComplete, no random roll chooses between OutOfSpins and PurchaseCooldown here.
        DOVirtual.DelayedCall(3f, () =>
        {
            errorMessage.gameObject.SetActive(false);

            UpdateSpinBalance(MainUser.Instance.GetSpinBalance());

            WheelState state = spinBalance > 0 ? WheelState.Idle : purchaseMade ? WheelState.PurchaseCooldown : WheelState.OutOfSpins;

            SetState(state);
        });
    }

    void Update()
    {
        // Raises the error when a spin has waited more than 10 s after spinStartTime without any
        // server reply.
        if (wheel.State == WheelState.Spinning && !gotSpinResponse && Time.time - spinStartTime > 10f)
        {
            ShowError();
        }

        if (wheel.State == WheelState.OutOfSpins || wheel.State == WheelState.PurchaseCooldown)
        {
            nextSpinText.gameObject.SetActive(true);

            // Both values are in whole seconds; for example, nextFreeSpinTime 1000 and an
            // estimated server time of 875 leave 125 s.
            int secondsToNextSpin = MainUser.Instance.GetUserState().nextFreeSpinTime - MetaGameServerManager.Instance.EstimatedServerTime;

            // When the free spin is due, one spin is granted locally and purchaseMade is cleared
            // so the next empty balance can offer a purchase again, then the wheel returns to
            // Idle.
            if (secondsToNextSpin <= 0)
            {
                nextSpinText.gameObject.SetActive(false);

                UpdateSpinBalance(1);
                purchaseMade = false;

                SetState(WheelState.Idle);
            }
            else if (secondsToNextSpin != currTimeToNextSpin)
            {
                currTimeToNextSpin = secondsToNextSpin;
                nextSpinText.text = string.Format(NEXT_SPIN_FORMAT, Helpers.SecondsToTimerString3(secondsToNextSpin));
            }
        }
        else
        {
            nextSpinText.gameObject.SetActive(false);
        }
    }
}
