/*
 * Drives a prize wheel UI: it builds 24 lights and the slot visuals, shows the spin button for the
 * current WheelState, and animates spins with DOTween. Outside code calls SetState, then StartSpin
 * when a spin begins, then SetTarget once the result is known. Update moves the internal SpinState
 * from TargetReady to SpinToTarget after a minimum spin-up time, and the wheel tween switches to
 * Prize one second before it stops. Light animations run as tweens tagged with IDs (idle, spin
 * loop, prize) and are killed by ID when the phase changes. SpinComplete fires at the end of the
 * prize animation for plain prizes, or after the collect button is pressed for boosters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;
using TMPro;

public class Wheel : MonoBehaviour
{
    /// <summary>
    /// Raised with the current State, so a listener can tell a spin request from a buy request,
    /// since the same button shows the Buy face in OutOfSpins.
    /// </summary>
    public event Action<WheelState> SpinButtonPressed;
    public event Action SpinComplete;

    public WheelState State { get; private set; }

    /// <summary>
    /// Minimum seconds after StartSpin before a ready target launches the wheel; Update checks it.
    /// </summary>
    public float startAccelMinDuration = 1f;
    /// <summary>
    /// Seconds over which the chase lights speed up from time scale 0.2 to 1 during StartSpin.
    /// </summary>
    public float startAccelMaxDuration = 2f;
    /// <summary>
    /// Seconds over which the chase then speeds up to spinTimeScaleMax once the wheel moves.
    /// </summary>
    public float spinAccelDuration = 2f;

    /// <summary>
    /// The rotation is split into two tweens of these durations, and each covers a share of the
    /// distance equal to its share of the total time (see SpinToTarget).
    /// </summary>
    public float spinStartDuration = 2f;
    public Ease spinStartEase = Ease.InCubic;
    public float spinStopDuration = 2f;
    public Ease spinStopEase = Ease.OutExpo;

    /// <summary>
    /// Internal animation phase, kept apart from the public State; Update reads it every frame.
    /// </summary>
    SpinState spinState;
    int targetSlot;
    SpecialAbilityType targetBoosterType;

    const float NUMBER_OF_LIGHTS = 24f;

    /// <summary>
    /// IDs let a whole group of tweens and pending callbacks be killed at once when the phase
    /// changes.
    /// </summary>
    const string IDLE_TWEEN_ID = "Wheel_Idle";
    const string SPIN_LOOP_TWEEN_ID = "Wheel_Loop";
    const string PRIZE_TWEEN_ID = "Wheel_Prize";

    Transform lightsRotator;
    Transform wheelRotator;
    Image prizeOverlay;
    CanvasGroup prizeOverlayGroup;
    Button prizeCollectButton;
    Transform spotlight;

    Button spinButton;
    Image spinButtonEnabled;
    Image spinButtonEnabledGlow;
    Image spinButtonDisabled;
    Image spinButtonBuy;
    TMP_Text spinButtonBuySpinsText;
    TMP_Text spinButtonBuyPriceText;

    Image wheelOverlay;

    List<WheelLight> lights = new List<WheelLight>();
    List<WheelSlot> slots = new List<WheelSlot>();

    /// <summary>
    /// Latest spin-loop sequence; StartLightsLoop replaces it on every pass, so Update sets its
    /// timeScale every frame.
    /// </summary>
    Sequence currLightsSequence;
    float spinStartTime;
    float spinReadyTime;
    /// <summary>
    /// spinReadyTimeScale freezes currTimeScale at launch, so the later speed-up continues from
    /// that value.
    /// </summary>
    float currTimeScale;
    float spinReadyTimeScale;

    /// <summary>
    /// With 24 lights, a chase pass lasts 24 × 0.03 = 0.72 s at time scale 1, and each light stays
    /// full for 0.2 s.
    /// </summary>
    float lightsOnInterval = 0.03f;
    float lightsOffDelay = 0.2f;
    float startTimeScaleMin = 0.2f;
    float startTimeScaleMax = 1f;
    float spinTimeScaleMax = 2f;

    /// <summary>
    /// 1 means lit and 0 means dark; the pattern repeats around the ring and is shifted by
    /// idleLightsOffset on each idle tick.
    /// </summary>
    int[][] idleLightPatterns = new int[][] {
        new int[]{1, 0},
        new int[]{1, 0, 0},
        new int[]{1, 0, 0, 0},
        new int[]{1, 1, 0},
        new int[]{1, 1, 0, 0},
        new int[]{1, 1, 1, 0}
    };
    int idleLightsOffset;

    void Awake()
    {
        wheelRotator = transform.Find("WheelRotator");
        lightsRotator = transform.Find("LightsRotator");

        prizeOverlay = transform.Find("PrizeOverlay").GetComponent<Image>();
        prizeCollectButton = prizeOverlay.transform.Find("Button").GetComponent<Button>();
        prizeOverlayGroup = prizeCollectButton.GetComponent<CanvasGroup>();
        prizeCollectButton.onClick.AddListener(PrizeCollected);

        spotlight = transform.Find("Spotlight");
        spotlight.gameObject.SetActive(false);

        Transform lightTemplate = transform.Find("LightTemplate");
        Transform lightsParent = lightsRotator.Find("Lights");
        // 24 lights at 15° steps cover the full 360°.
        for (int n = 0; n < NUMBER_OF_LIGHTS; n++)
        {
            Transform light = Instantiate(lightTemplate.gameObject).transform;
            light.SetParent(lightsParent);
            light.localPosition = Vector3.zero;
            light.localScale = Vector3.one;
            light.localEulerAngles = 15f * n * Vector3.forward;
            lights.Add(light.GetComponent<WheelLight>());
        }
        // The template is hidden only after cloning, so the clones are created active.
        lightTemplate.gameObject.SetActive(false);

        spinButton = transform.Find("SpinButton").GetComponent<Button>();
        spinButton.onClick.AddListener(() => { if (SpinButtonPressed != null) SpinButtonPressed(State); });
        spinButtonEnabled = spinButton.transform.Find("Enabled").GetComponent<Image>();
        spinButtonEnabledGlow = spinButton.transform.Find("Enabled/Glow").GetComponent<Image>();
        spinButtonDisabled = spinButton.transform.Find("Disabled").GetComponent<Image>();
        spinButtonBuy = spinButton.transform.Find("Buy").GetComponent<Image>();
        spinButtonBuySpinsText = spinButtonBuy.transform.Find("SpinsText").GetComponent<TMP_Text>();
        spinButtonBuyPriceText = spinButtonBuy.transform.Find("PriceText").GetComponent<TMP_Text>();

        wheelOverlay = transform.Find("WheelOverlay").GetComponent<Image>();

        // Removing before adding keeps at most one subscription from this wheel; the price is
        // refreshed later only if the purchase handler is not yet initialized.
        PurchaseHandler.Instance.OnInitialized -= SetSpinButtonBuyPriceText;
        if (!PurchaseHandler.Instance.isInitialized)
        {
            PurchaseHandler.Instance.OnInitialized += SetSpinButtonBuyPriceText;
        }
    }

    void SetSpinButtonBuyPriceText()
    {
        // spinPack stays null until Init runs, so before then the handler does nothing.
        if (spinPack != null && spinButtonBuyPriceText != null)
        {
            spinButtonBuyPriceText.text = spinPack.localizedPriceString;
        }
    }

    StoreItemData spinPack;

    public void Init(WheelSlotModel[] slotModels, StoreItemData spinPack)
    {
        Transform slotTemplate = transform.Find("SlotTemplate");
        Transform slotParent = wheelRotator.Find("Slots");
        // Sorting by index makes slots[i] the i-th slot in index order, which SpinToTarget and
        // ShowPrize address through targetSlot.
        foreach (WheelSlotModel slotModel in slotModels.OrderBy(s => s.index))
        {
            WheelSlot slot = Instantiate(slotTemplate.gameObject).GetComponent<WheelSlot>();
            slot.transform.SetParent(slotParent);
            slot.transform.localPosition = Vector3.zero;
            slot.transform.localScale = Vector3.one;
            // Degrees per slot are computed in integers and then multiplied by the index; with 8
            // slots, index 3 sits at 360 / 8 * 3 = 135°.
            slot.transform.localEulerAngles = 360 / slotModels.Length * slotModel.index * Vector3.forward;
            slot.Init(slotModel);
            slots.Add(slot);
        }
        slotTemplate.gameObject.SetActive(false);

        this.spinPack = spinPack;
        spinButtonBuySpinsText.text = $"{spinPack.value} SPINS";
        spinButtonBuyPriceText.text = spinPack.localizedPriceString;

        // Scale down to fit within the parent bounds
        Vector3[] boundaryLocalCorners = new Vector3[4];
        // The x of the bottom-left local corner gives the distance to the left edge. A frame
        // reaching 600 inside a parent reaching 500 gets scale 500 / 600 ≈ 0.83, and a frame that
        // already fits keeps its scale.
        transform.parent.GetComponent<RectTransform>().GetLocalCorners(boundaryLocalCorners);
        float boundaryInnerX = Mathf.Abs(boundaryLocalCorners[0].x);
        transform.Find("Frame").GetComponent<RectTransform>().GetLocalCorners(boundaryLocalCorners);
        float wheelOuterX = Mathf.Abs(boundaryLocalCorners[0].x);
        if (wheelOuterX > boundaryInnerX)
        {
            transform.localScale = (boundaryInnerX / wheelOuterX) * Vector3.one;
        }
    }

    public void StartSpin()
    {
        SetSpinState(SpinState.StartSpin);
    }

    /// <summary>
    /// Only records the result; Update launches the wheel once startAccelMinDuration has passed
    /// since StartSpin, so a quick result still gets a visible spin-up.
    /// </summary>
    public void SetTarget(int targetSlot, SpecialAbilityType boosterType)
    {
        this.targetSlot = targetSlot;
        this.targetBoosterType = boosterType;
        SetSpinState(SpinState.TargetReady);
    }

    public void SetState(WheelState state)
    {
        // Spinning leaves the SpinState untouched so a running spin animation continues, while the
        // other states reset or stop the lights.
        State = state;
        switch (state)
        {
            case WheelState.Idle:
                SetSpinState(SpinState.Idle);
                SetButtonState(ButtonState.Enabled);
                SetWheelOverlay(false);
                break;
            case WheelState.Spinning:
                SetButtonState(ButtonState.Spinning);
                SetWheelOverlay(false);
                break;
            case WheelState.OutOfSpins:
                SetSpinState(SpinState.Idle);
                SetButtonState(ButtonState.BuySpins);
                SetWheelOverlay(true);
                break;
            case WheelState.Purchasing:
            case WheelState.Error:
            case WheelState.PurchaseCooldown:
                SetSpinState(SpinState.Off);
                SetButtonState(ButtonState.Disabled);
                SetWheelOverlay(true);
                break;
        }
    }

    enum SpinState
    {
        Off,
        Idle,
        StartSpin,
        TargetReady,
        SpinToTarget,
        Prize
    }

    void SetSpinState(SpinState state)
    {
        spinState = state;
        switch (state)
        {
            // Clearing the booster type makes ShowPrize treat the next result as plain unless
            // SetTarget sets a type again.
            case SpinState.Off:
                targetBoosterType = SpecialAbilityType.None;
                DOTween.Kill(IDLE_TWEEN_ID);
                DOTween.Kill(SPIN_LOOP_TWEEN_ID);
                LightsOff();
                break;
            case SpinState.Idle:
                targetBoosterType = SpecialAbilityType.None;
                DOTween.Kill(IDLE_TWEEN_ID);
                // Only idle tweens are killed here; spin-loop and prize tweens are left running.
                StartIdleLights();
                break;
            case SpinState.StartSpin:
                spinStartTime = Time.time;
                LightsOn();
                StartLightsLoop();
                break;
            // Nothing to do yet; Update moves on to SpinToTarget when the minimum time is reached.
            case SpinState.TargetReady:
                break;
            case SpinState.SpinToTarget:
                SpinToTarget();
                break;
            case SpinState.Prize:
                ShowPrize();
                break;
        }
    }

    enum ButtonState
    {
        Enabled,
        Spinning,
        Disabled,
        BuySpins
    }

    void SetButtonState(ButtonState state)
    {
        // Killing the glow tween first stops the endless yoyo fade from stacking when Enabled is
        // set again, and from running while the glow is hidden.
        DOTween.Kill(spinButtonEnabledGlow);
        switch (state)
        {
            case ButtonState.Enabled:
                spinButton.interactable = true;
                spinButtonEnabled.gameObject.SetActive(true);
                spinButtonEnabledGlow.color = new Color(1, 1, 1, 0f);
                spinButtonEnabledGlow.DOFade(0.75f, 0.5f).SetLoops(-1, LoopType.Yoyo);
                spinButtonDisabled.gameObject.SetActive(false);
                spinButtonBuy.gameObject.SetActive(false);
                break;
            case ButtonState.Spinning:
                spinButton.interactable = false;
                spinButtonEnabled.gameObject.SetActive(false);
                spinButtonDisabled.gameObject.SetActive(true);
                spinButtonDisabled.color = Color.white;
                spinButtonBuy.gameObject.SetActive(false);
                break;
            case ButtonState.Disabled:
                spinButton.interactable = false;
                spinButtonEnabled.gameObject.SetActive(false);
                spinButtonDisabled.gameObject.SetActive(true);
                spinButtonDisabled.color = new Color(0.7f, 0.7f, 0.7f);
                spinButtonBuy.gameObject.SetActive(false);
                break;
            case ButtonState.BuySpins:
                // The price text is re-read each time the buy face is shown.
                spinButtonBuyPriceText.text = spinPack.localizedPriceString;
                spinButton.interactable = true;
                spinButtonEnabled.gameObject.SetActive(false);
                spinButtonDisabled.gameObject.SetActive(false);
                spinButtonBuy.gameObject.SetActive(true);
                break;
        }
    }

    void SetWheelOverlay(bool on)
    {
        wheelOverlay.gameObject.SetActive(on);
    }

    void LightsOff()
    {
        foreach (WheelLight light in lights)
        {
            light.SetOff();
        }
    }

    void LightsOn()
    {
        foreach (WheelLight light in lights)
        {
            light.SetOn();
        }
    }

    void StartLightsLoop()
    {
        DOTween.Kill(IDLE_TWEEN_ID);
        DOTween.Kill(PRIZE_TWEEN_ID);
        // Each pass schedules every light to go full and then back to on, and at its end schedules
        // the next pass, so the chase loops until the SPIN_LOOP ID is killed.
        currLightsSequence = DOTween.Sequence().SetId(SPIN_LOOP_TWEEN_ID);
        for (int n = 0; n < lights.Count; n++)
        {
            WheelLight light = lights[n];
            currLightsSequence.InsertCallback(n * lightsOnInterval, () => light.SetFull(true));
            currLightsSequence.InsertCallback(lightsOffDelay + n * lightsOnInterval, light.SetOn);
        }
        // The next pass starts at 0.72 s, before the last lights return to on 0.2 s later, so
        // consecutive passes overlap slightly.
        currLightsSequence.InsertCallback(lights.Count * lightsOnInterval, StartLightsLoop);
    }

    void StartIdleLights()
    {
        int[] idlePattern = idleLightPatterns[UnityEngine.Random.Range(0, idleLightPatterns.Length)];
        // Flashing is possible only for patterns with a single lit position, and then with a 50%
        // chance per tick.
        bool idleLightFlash = idlePattern.Count(n => n == 1) == 1 && UnityEngine.Random.value < 0.5f;
        for (int n = 0; n < lights.Count; n++)
        {
            WheelLight light = lights[n];

            // With pattern {1,0,0}, offset 0 lights positions 0, 3, 6 and so on, and offset 1
            // lights 2, 5, 8 and so on, so the lit positions step back by one each second.
            bool isLightOn = idlePattern[(n + idleLightsOffset) % lights.Count % idlePattern.Length] == 1;
            if (isLightOn && idleLightFlash)
            {
                light.SetFull(false);
                DOVirtual.DelayedCall(0.5f, light.SetOn).SetId(IDLE_TWEEN_ID);
            }
            else if (isLightOn)
            {
                light.SetOn();
            }
            else
            {
                light.SetOff();
            }
        }
        idleLightsOffset++;
        // Reschedules itself every second under the idle ID, so the loop runs until that ID is
        // killed.
        DOVirtual.DelayedCall(1f, StartIdleLights).SetId(IDLE_TWEEN_ID);
    }

    void SpinToTarget()
    {
        spinReadyTime = Time.time;
        spinReadyTimeScale = currTimeScale;

        // With targetSlot 2 of 8 slots, prizeAngle is -90 and spinDistance is 1800 - 90 = 1710°;
        // with 2 s + 2 s durations the first tween ends at 855°. Both targets are absolute
        // rotations, so the end angle does not depend on where the previous spin stopped.
        float prizeAngle = -targetSlot * 360 / slots.Count;
        float spinDistance = 360 * 5 + prizeAngle;
        float totalDuration = spinStartDuration + spinStopDuration;
        float startDistance = spinDistance * spinStartDuration / totalDuration;

        Sequence seq = DOTween.Sequence();
        seq.Append(wheelRotator.DOLocalRotate(startDistance * Vector3.forward, spinStartDuration, RotateMode.FastBeyond360).SetEase(spinStartEase));
        seq.Append(wheelRotator.DOLocalRotate(spinDistance * Vector3.forward, spinStopDuration, RotateMode.FastBeyond360).SetEase(spinStopEase));
        // Prize begins 1 s before the sequence ends, and ShowPrize's 1 s delays make its first
        // effects land as the wheel stops.
        seq.InsertCallback(seq.Duration(true) - 1f, () => SetSpinState(SpinState.Prize));

        services.SoundsManager.PlaySound(services.SFX.SFX_SPIN_WHEEL, 0f, 1f);
    }

    void ShowPrize()
    {
        // Stops the chase so the flashes below control every light.
        DOTween.Kill(SPIN_LOOP_TWEEN_ID);
        LightsOff();

        Sequence seq = DOTween.Sequence();
        seq = DOTween.Sequence().SetId(PRIZE_TWEEN_ID);
        seq.InsertCallback(1f, () => slots[targetSlot].ShowPrize(targetBoosterType));
        seq.InsertCallback(1f, () => services.SoundsManager.PlaySound(services.SFX.SFX_SPIN_END, 0f, 0.9f));

        bool isBooster = targetBoosterType != SpecialAbilityType.None;
        if (isBooster)
        {
            prizeOverlay.gameObject.SetActive(true);
            prizeOverlay.color = new Color(0, 0, 0, 0);
            prizeOverlayGroup.alpha = 0;

            seq.InsertCallback(1f, () => spotlight.gameObject.SetActive(true));
            // Overlay timeline: at 1.5 s it dims to 0.4, at 3 s it darkens to 0.8, and at 3.5 s
            // the collect button group appears.
            seq.Insert(1.5f, prizeOverlay.DOFade(0.4f, 0.8f).SetEase(Ease.OutExpo));
            seq.Insert(3f, prizeOverlay.DOFade(0.8f, 0.5f).SetEase(Ease.InExpo));
            seq.InsertCallback(3.5f, () => prizeOverlayGroup.alpha = 1);
        }

        float flashStartDelay = 1f;
        // Booster: lights go full at 1.0, 1.8 and 2.6 s and back at 1.4, 2.2 and 3.0 s. Plain:
        // full at 1 s, off at 2 s.
        float flashInterval = isBooster ? 0.4f : 1f;
        int flashes = isBooster ? 3 : 1;
        for (int n = 0; n < flashes; n++)
        {
            foreach (WheelLight light in lights)
            {
                float onTime = flashStartDelay + flashInterval * 2 * n;
                seq.InsertCallback(onTime, () => light.SetFull(false));
                float offTime = flashStartDelay + flashInterval * (2 * n + 1);
                // Only the last flash ends with SetOff and leaves the ring dark; earlier flashes
                // return to on in between.
                seq.InsertCallback(offTime, n == flashes - 1 ? (TweenCallback)light.SetOff : light.SetOn);
            }
        }

        if (!isBooster)
        {
            // A plain prize completes one second after the sequence's existing end; a booster
            // prize waits for PrizeCollected instead.
            seq.AppendInterval(1f);
            seq.AppendCallback(() => { if (SpinComplete != null) SpinComplete(); }); // slow, non-booster spins are complete at animation end
        }
    }

    void PrizeCollected()
    {
        prizeOverlay.DOFade(0, 0.3f);
        // The overlay object is disabled only after the group fade finishes.
        prizeOverlayGroup.DOFade(0, 0.3f).OnComplete(() => { prizeOverlay.gameObject.SetActive(false); });
        spotlight.gameObject.SetActive(false);
        slots[targetSlot].CollectBoosterPrize();
        // The 0.3 s delay matches the fades; the prize ID lets OnDestroy cancel this callback.
        DOVirtual.DelayedCall(0.3f, () => { if (SpinComplete != null) SpinComplete(); }).SetId(PRIZE_TWEEN_ID); // fast, booster spins are complete at prize collect
    }

    void OnDestroy()
    {
        // Kills every tween this wheel started, by target or ID, so no pending callback runs after
        // destruction.
        DOTween.Kill(spinButtonEnabledGlow);
        DOTween.Kill(IDLE_TWEEN_ID);
        DOTween.Kill(SPIN_LOOP_TWEEN_ID);
        DOTween.Kill(PRIZE_TWEEN_ID);
    }

    void Update()
    {
        switch (spinState)
        {
            case SpinState.StartSpin:
                // One second into StartSpin with the default 2 s maximum, InverseLerp gives 0.5
                // and the time scale is 0.6; after 2 s it stays at 1.
                currTimeScale = Mathf.Lerp(startTimeScaleMin, startTimeScaleMax, Mathf.InverseLerp(spinStartTime, spinStartTime + startAccelMaxDuration, Time.time));
                currLightsSequence.timeScale = currTimeScale;
                break;
            case SpinState.TargetReady:
                // The time scale is not updated in this phase, so it holds its last StartSpin
                // value until launch.
                if (Time.time - spinStartTime >= startAccelMinDuration)
                    SetSpinState(SpinState.SpinToTarget);
                break;
            case SpinState.SpinToTarget:
                // Speeds up from the value at launch to 2 over spinAccelDuration; InverseLerp
                // clamps, so the scale then stays at 2.
                currTimeScale = Mathf.Lerp(spinReadyTimeScale, spinTimeScaleMax, Mathf.InverseLerp(spinReadyTime, spinReadyTime + spinAccelDuration, Time.time));
                currLightsSequence.timeScale = currTimeScale;
                break;
        }
    }
}
