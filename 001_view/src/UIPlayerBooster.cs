/*
 * Drives one side's booster widget: an energy bar that fills toward a maximum, then an activate
 * button, with a card and a piece icon animated through DOTween. Awake must run first, because it
 * caches every child by name. Init (from a player control) and InitTour (fixed card data) both
 * pass through InitInternal, which leaves the card hidden. Rebuild, PlayTour or RevealBoosterCard
 * then bring it into view. SetState is the central switch that toggles the child objects for each
 * BoosterState through SetEnergyBar, SetActivateButton and SetSortingOverride. Looping highlight
 * tweens share a per-side id, so each state change and OnDestroy can kill them together.
 */
using UnityEngine;
using TMPro;
using System;
using controls;
using services;
using UnityEngine.UI;
using utils;
// using utils.movesTargeting;
using PrefabTypes = utils.PrefabTypes;
using DG.Tweening;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;

public class UIPlayerBooster: MonoBehaviour
{
    public event Action ActivateButtonClicked;
    /// <summary>
    /// The piece icon starts at (475, 221) with scale 100 and settles at (421, 181) with scale 50.
    /// The x is mirrored per side, so the left booster uses -475 and -421.
    /// </summary>
    static readonly Vector3 pieceIconInitialPosition = new Vector3(475, 221);
    static readonly float pieceIconInitialScale = 100f;
    static readonly Vector3 pieceIconTargetPosition = new Vector3(421, 181);
    static readonly float pieceIconTargetScale = 50f;

    RectTransform fill;
    TMP_Text text;
    TMP_Text disabledText;
    Button activateButton;
    Image activateButtonImageEnabled;
    Image activateButtonImageHighlighted;
    Image activateButtonImagePressed;
    SpriteRenderer pieceIcon;
    Transform handPointer;

    // inner
    Image bar;

    GameObject lockedImage;
    bool interactable = true;

    // fill animation
    float minFillWidth = 70;
    float maxFillWidth = 282;

    // card
    ChestCard boosterCard;
    /// <summary>
    /// Captured once in Awake. Later code snaps the card back here before bouncing or bobbing it,
    /// so killed relative tweens leave no offset that builds up.
    /// </summary>
    Vector3 boosterCardLayoutPosition;

    /// <summary>
    /// The Canvas on the pressed image. SetSortingOverride also lends its sorting layer to the card
    /// renderers.
    /// </summary>
    Canvas sortingOverrideCanvas;
    SpecialAbilityModel boosterConfig;

    // data
    public Transform EnergyTarget => pieceIcon.transform;
    bool isLeft;
    /// <summary>
    /// While true, SetEnergyBar scales the card to zero whatever the state.
    /// </summary>
    bool hidden;
    int currEnergy;
    public int CurrentEnergy => currEnergy;
    int maxEnergy;
    /// <summary>
    /// Set by BoosterUseStart and read once by BoosterUseEnd.
    /// </summary>
    bool boosterUsed;
    Tween energyTween;
    float energyTweenDuration = 0.1f;
    /// <summary>
    /// Built per side in InitInternal, so killing it stops only this booster's highlight tweens.
    /// </summary>
    string highlightTweenId;

    controls.PlayerClientControl control;

    // methods
    void Awake()
    {
        // transform.Find returns null for a missing child, so a renamed child makes these lookups
        // throw here.
        fill = transform.Find("Fill").GetComponent<RectTransform>();
        text = transform.Find("Text").GetComponent<TMP_Text>();
        activateButton = transform.Find("ActivateButton").GetComponent<Button>();
        activateButtonImageEnabled = activateButton.transform.Find("Enabled").GetComponent<Image>();
        disabledText = transform.Find("DisabledText").GetComponent<TMP_Text>();
        activateButtonImageHighlighted = activateButton.transform.Find("Highlighted").GetComponent<Image>();
        activateButtonImagePressed = activateButton.transform.Find("Pressed").GetComponent<Image>();
        lockedImage = transform.Find("Locked").gameObject;
        pieceIcon = transform.Find("PieceIcon").GetComponent<SpriteRenderer>();
        bar = transform.Find("Bar").GetComponent<Image>();
        boosterCard = transform.Find("BoosterCard").GetComponent<ChestCard>();
        boosterCardLayoutPosition = boosterCard.transform.localPosition;
        // The card stays invisible until a reveal or a tour step scales it up.
        boosterCard.transform.localScale = Vector3.zero;

        sortingOverrideCanvas = activateButtonImagePressed.GetComponent<Canvas>();
        postFillPS = transform.Find("PostFillExplosion").GetComponent<ParticleSystem>();
        handPointer = transform.Find("HandPointer");
        // Hidden until SetActivateButton shows it during onboarding.
        handPointer.gameObject.SetActive(false);
    }

    public void Init(bool isLeft, PlayerClientControl control)
    {
        this.control = control;
        // The card data comes from the ability the control reports as available.
        var config = Match3Engine.SpecialAbility.GetConfigModel(control.GetAvailableSpecialAbility());
        InitInternal(isLeft, config);
    }

    public void InitTour()
    {
        // The side comes from the object name: "BoosterLeft" means left, and any other name means
        // right.
        isLeft = this.name == "BoosterLeft";
        // Fixed card data for the tour. The left side gets an Epic Magic Wand and the right side a
        // Rare Crazy Rocket.
        SpecialAbilityModel fakeInfo = new SpecialAbilityModel { rarity = isLeft ? SpecialAbilityModel.Rarity.Epic : SpecialAbilityModel.Rarity.Rare, title = isLeft ? "Magic Wand" : "Crazy Rocket", type = isLeft ? "Magic" : "SpecialDelivery", description = string.Empty };
        InitInternal(isLeft, fakeInfo);
        hidden = false;

        // With a zero minimum, an empty bar has zero width. Setting the width now makes the next
        // SetEnergy tween start from empty rather than from the prefab width.
        minFillWidth = 0;
        fill.sizeDelta = new Vector2(0, fill.sizeDelta.y);
        energyTweenDuration = 0.3f;
        boosterCard.transform.Find("RotateContainer").localEulerAngles = Vector3.zero;
        pieceIcon.transform.localPosition = new Vector3((isLeft ? -1 : 1) * pieceIconTargetPosition.x, pieceIconTargetPosition.y);
        SetState(BoosterState.EnergyBar);
        // Left shows 0/7 and right 0/6. The card, icon and text are then hidden so PlayTour can
        // bring them in.
        SetEnergy(0, isLeft ? 7 : 6);
        boosterCard.transform.localScale = Vector3.zero;
        pieceIcon.transform.localScale = Vector3.zero;
        text.gameObject.SetActive(false);
    }

    
    /// <summary>
    /// Returns the sequence for the caller to place. The card grows to 35 and the icon to 50
    /// together over 0.2 s, then the count text appears.
    /// </summary>
    public Sequence PlayTour()
    {
        var sequence = DOTween.Sequence();
        sequence.Append(boosterCard.transform.DOScale(35f, 0.2f));
        sequence.Join(pieceIcon.transform.DOScale(pieceIconTargetScale, 0.2f));
        sequence.AppendCallback(() => {
            text.gameObject.SetActive(true);
        });
        if (isLeft)
        {
            // The insert time is absolute, so at 0.3 s, just after the scale-up, the left bar
            // fills to 6/7.
            sequence.InsertCallback(0.3f, () => {
                SetEnergy(6, 7);
            });
        }
        return sequence;
    }

    void InitInternal(bool isLeft, SpecialAbilityModel abilityConfig)
    {
        this.isLeft = isLeft;
        this.boosterConfig = abilityConfig;
        highlightTweenId = "UIPlayerBooster_highlight_" + (isLeft ? "left" : "right");
        var abilityInfo1 = new CardInfo
        {
            cardColor = (CardColor)abilityConfig.rarity,
            prizeType = PrizeType.SpecialAbility,
            abilityType = abilityConfig.ToType(),
            abilityName = abilityConfig.title,
            description = abilityConfig.description,
            rarity = abilityConfig.rarity
        };
        boosterCard.Reset();
        boosterCard.Init(abilityInfo1);

        // The booster starts hidden with the icon at its large initial spot. Rebuild,
        // RevealBoosterCard or InitTour later clear the flag and move the icon.
        hidden = true;
        pieceIcon.transform.localPosition = new Vector3((isLeft ? -1 : 1) * pieceIconInitialPosition.x, pieceIconInitialPosition.y);
        pieceIcon.transform.localScale = pieceIconInitialScale * Vector3.one;

        activateButton.onClick.AddListener(OnActivateButtonClicked);
    }

    /// <summary>
    /// Jumps straight to the revealed layout without the reveal sequence. The icon goes to its
    /// target pose, the card's y is fixed at 228, and its RotateContainer grows from 0 to 1 over
    /// 0.3 s.
    /// </summary>
    public void Rebuild()
    {
        SetState(BoosterState.EnergyBar);
        pieceIcon.transform.localPosition = new Vector3((isLeft ? -1 : 1) * pieceIconTargetPosition.x, pieceIconTargetPosition.y);
        pieceIcon.transform.localScale = pieceIconTargetScale * Vector3.one;

        boosterCard.transform.localPosition = new Vector3(boosterCard.transform.localPosition.x, 228);
        boosterCard.Rotate(0.05f, Ease.Linear);
        boosterCard.transform.Find("RotateContainer").localScale = Vector3.zero;
        boosterCard.transform.Find("RotateContainer").DOScale(1f, 0.3f);
        hidden = false;
    }

    void OnActivateButtonClicked()
    {
        // The pressed visuals are applied before subscribers run, so a handler that sets another
        // state overrides them.
        SetState(BoosterState.ActivateButtonPressed);
        if (ActivateButtonClicked != null)
        {
            ActivateButtonClicked();
        }
    }

    /// <summary>
    /// The energy is clamped to the maximum. A running fill tween is killed without completing, so
    /// the new tween starts from the current width and not the old target. Mathf.Lerp clamps its
    /// fraction, so negative energy shows the minimum width, though the text still prints the raw
    /// number. For example, 4 of 8 tweens the width to 176 and shows "4/8", while 8 of 8 shows
    /// "FULL".
    /// </summary>
    public void SetEnergy(int energy, int maxEnergy)
    {
        currEnergy = Mathf.Min(energy, maxEnergy);
        this.maxEnergy = maxEnergy;
        if (energyTween != null)
        {
            energyTween.Kill(false);
        }

        float startSize = fill.sizeDelta.x;
        float targetSize = Mathf.Lerp(minFillWidth, maxFillWidth, (float)currEnergy / (float)maxEnergy);
        energyTween = DOTween.To(value =>
        {
            fill.sizeDelta = new Vector2(value, fill.sizeDelta.y);
        }, startSize, targetSize, energyTweenDuration);
        // Clearing the reference on completion stops the next call from killing a finished tween.
        energyTween.OnComplete(() =>
        {
            energyTween = null;
        });

        text.text = currEnergy == maxEnergy ? "FULL" : string.Format("{0}/{1}", currEnergy, maxEnergy);
    }

    /// <summary>
    /// Reads control, which only Init sets, so this needs Init and not InitTour. The new value is
    /// capped by the engine's energy: with 5 current, +3 and control.Energy 6, the bar goes to 6.
    /// </summary>
    public void IncrementEnergy(int amount)
    {
        int newAmount = currEnergy + amount;
        if (newAmount > control.Energy)
        {
            Debug.LogFormat("Oops - Energy was about to go over engine value: {0} vs {1}", currEnergy, control.Energy);
        }

        newAmount = Math.Min(newAmount, control.Energy);
        // The bump feedback plays only while the bar is showing. In other states the value is
        // still updated silently.
        if (currentBoosterState == BoosterState.EnergyBar)
        {
            // Killing first lets rapid increments restart the pop from 0.7 × 50 = 35 instead of
            // stacking scale tweens.
            pieceIcon.transform.DOKill(false);
            pieceIcon.transform.localScale = 0.7f * pieceIconTargetScale * Vector3.one;
            pieceIcon.transform.DOScale(pieceIconTargetScale, 0.3f).SetEase(Ease.OutBack, 5f);

            boosterCard.transform.DOKill(false);
            boosterCard.transform.localPosition = boosterCardLayoutPosition;
            // Two yoyo loops move the card up 5 units and back over 0.2 s in total.
            boosterCard.transform.DOLocalMoveY(boosterCardLayoutPosition.y + 5, 0.1f).SetLoops(2, LoopType.Yoyo);

            postFillPS.Play();
        }
        // Reuses the maximum stored by the last SetEnergy call.
        SetEnergy(newAmount, maxEnergy);
    }

    BoosterState currentBoosterState;
    public void SetState(BoosterState state)
    {
        Debug.LogFormat("UIPlayerBooster::SetState isLeft={0} state={1}", isLeft, state);
        // Kept so the ready voice line can be skipped on transitions within the button states.
        var previousBoosterState = currentBoosterState;
        currentBoosterState = state;
        switch (state)
        {
            case BoosterState.BeforeBoosterReveal:
                lockedImage.SetActive(false);
                SetActivateButton(active: false);
                SetSortingOverride(overrideSorting: false);
                SetEnergyBar(active: true, showTextAndFill: false);
                break;
            case BoosterState.EnergyBar:
                lockedImage.SetActive(false);
                SetEnergyBar(active: true, showTextAndFill: true);
                SetActivateButton(active: false);
                SetSortingOverride(overrideSorting: false);
                break;
            case BoosterState.ActivateButtonEnabled:
                lockedImage.SetActive(false);
                activateButtonImageEnabled.gameObject.SetActive(true);
                activateButtonImagePressed.gameObject.SetActive(false);
                SetEnergyBar(active: false);
                SetActivateButton(active: true, highlight: true);
                SetSortingOverride(overrideSorting: false);
                // The sound plays on entering from the bar or disabled states, but not when
                // returning from pressed to enabled or re-entering enabled.
                if (previousBoosterState != BoosterState.ActivateButtonPressed && previousBoosterState != BoosterState.ActivateButtonEnabled)
                {
                    SoundsManager.PlaySound(SFX.VO_BOOSTER_READY, 0f, 0.9f);
                }
                break;
            case BoosterState.ActivateButtonDisabled:
            // Both disabled states share one layout. The cooldown text wins first, then the
            // message is chosen by ability type, which needs boosterConfig to be set.
            case BoosterState.ActivateButtonDisabledCooldown:
            {
                lockedImage.SetActive(false);
                activateButtonImageEnabled.gameObject.SetActive(false);
                activateButtonImagePressed.gameObject.SetActive(false);
                SetEnergyBar(active: true, showTextAndFill: false, showDisabledState: true);
                SetActivateButton(active: false);
                SetSortingOverride(overrideSorting: false);
                if (state == BoosterState.ActivateButtonDisabledCooldown)
                {
                    disabledText.text = "Already used this turn";
                }
                else if (boosterConfig.ToType() == SpecialAbilityType.BLAST_PURPLE_FORCE_BOMB)
                {
                    disabledText.text = "No Purples\nto blow up";
                }
                else if (boosterConfig.ToType() == SpecialAbilityType.CLEAR_YELLOW)
                {
                    disabledText.text = "No Yellows\nto use";
                }
                else if (boosterConfig.ToType() == SpecialAbilityType.CLEAR_GREEN)
                {
                    disabledText.text = "No Greens\nto use";
                }
                else if (boosterConfig.ToType() == SpecialAbilityType.DETONATE_HYPERCUBES_BOMBS)
                {
                    disabledText.text = "Nothing\nto detonate";
                }
                else if (boosterConfig.ToType() == SpecialAbilityType.DETONATE_4_TILES_COLOR)
                {
                    disabledText.text = "Not enough\ncolors";
                }
                else
                {
                    disabledText.text = "Can't activate";
                }
                break;
            }
            case BoosterState.ActivateButtonPressed:
                lockedImage.SetActive(false);
                activateButtonImageEnabled.gameObject.SetActive(false);
                activateButtonImagePressed.gameObject.SetActive(true);
                SetEnergyBar(active: false);
                SetActivateButton(active: true, highlight: false);
                // Only the pressed state lifts the button canvas and the card renderers above
                // other UI.
                SetSortingOverride(overrideSorting: true);
                break;
            case BoosterState.Locked:
                lockedImage.SetActive(true);
                // Locked hides the icon. The other states restore it through SetEnergyBar.
                pieceIcon.gameObject.SetActive(false);
                SetEnergyBar(active: false);
                SetActivateButton(active: false);
                SetSortingOverride(overrideSorting: false);
                break;
        }
    }

    /// <summary>
    /// Moves every renderer under the card either to the pressed canvas's sorting layer or back to
    /// "PlayerUI".
    /// </summary>
    void SetSortingOverride(bool overrideSorting)
    {
        sortingOverrideCanvas.overrideSorting = overrideSorting;
        var renderers = boosterCard.transform.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            renderer.sortingLayerName = overrideSorting ? sortingOverrideCanvas.sortingLayerName : "PlayerUI";
        }
    }

#region brighness
    /// <summary>
    /// Unfocusing dims to 0.8 and drops back to the bar unless the booster is locked or not yet
    /// revealed. Focusing only restores brightness and leaves the state alone.
    /// </summary>
    public void SetFocus(bool focus)
    {
        SetBrightness(focus ? 1f : 0.8f);
        if (focus == false && currentBoosterState != BoosterState.Locked && currentBoosterState != BoosterState.BeforeBoosterReveal)
        {
            SetState(BoosterState.EnergyBar);
        }
    }
    void SetBrightness(float brightness)
    {
        var color = new Color(brightness, brightness, brightness, 1);
        bar.color = color;
        fill.GetComponent<Image>().color = color;
        text.color = color;

        pieceIcon.color = color;

        var renderers = boosterCard.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            renderer.material.color = color;
        }
    }
#endregion brighness

    /// <summary>
    /// Card tilt and scale depend on the mode. A showing bar gives a 5° tilt (+5 left, -5 right) at
    /// scale 35. Button modes give no tilt at scale 45. A hidden booster gives scale 0.
    /// </summary>
    void SetEnergyBar(bool active, bool showTextAndFill = false, bool showDisabledState = false)
    {
        // Snapping back here undoes any y-offset left when the relative bob or bounce tweens were
        // killed.
        boosterCard.transform.localPosition = boosterCardLayoutPosition;

        fill.gameObject.SetActive(showTextAndFill);
        text.gameObject.SetActive(showTextAndFill);
        disabledText.gameObject.SetActive(showDisabledState);
        boosterCard.SetCardBackVisible(active);
        boosterCard.transform.localEulerAngles = (isLeft ? 1 : -1) * (active == false ? 0 : 5) * Vector3.forward;
        boosterCard.transform.localScale = (hidden ? 0 : (active == false) ? 45 : 35 ) * Vector3.one;
        pieceIcon.gameObject.SetActive(active);
    }

    void SetActivateButton(bool active, bool highlight = false)
    {
        // Every state change goes through here, so the previous highlight loops are always stopped
        // before new ones start.
        DOTween.Kill(highlightTweenId, false);
        activateButtonImageHighlighted.gameObject.SetActive(false);

        activateButton.gameObject.SetActive(active);
        // The button is clickable only when it is shown and SetInteractable has allowed it.
        activateButton.interactable = active && interactable;
        activateButton.transform.localScale = Vector3.one;
        handPointer.gameObject.SetActive(false);
        if (highlight)
        {
            // A virtual value runs from -1 to 1 each second, so the highlight image blinks on for
            // 0.5 s and off for 0.5 s.
            DOVirtual.Float(-1f, 1f, 1f, f => activateButtonImageHighlighted.gameObject.SetActive(f < 0f)).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart).SetTarget(transform).SetId(highlightTweenId);
            Sequence s = DOTween.Sequence();
            s.Append(activateButton.transform.DOScale(1.1f, 0.5f).SetEase(Ease.OutExpo));
            s.Append(activateButton.transform.DOScale(1f, 0.5f).SetEase(Ease.OutExpo));
            s.SetLoops(-1, LoopType.Restart).SetId(highlightTweenId);

            // The card bobs 15 units up relative to its position and pulses to scale 50, both
            // yoyo-looping every 0.25 s.
            boosterCard.transform.DOLocalMoveY(15f, 0.25f).SetRelative().SetEase(Ease.OutCubic).SetLoops(-1, LoopType.Yoyo).SetId(highlightTweenId);
            boosterCard.transform.DOScale(50f, 0.25f).SetEase(Ease.OutCubic).SetLoops(-1, LoopType.Yoyo).SetId(highlightTweenId);
            // The hand pointer shows only while onboarding progression is below 100. Each 2.6 s
            // loop waits 0.5 s, taps three times (120→100→120, 0.2 s gaps), then waits 0.5 s.
            if ((int)UIOnboarding.Instance.Progression < 100)
            {
                handPointer.gameObject.SetActive(true);
                handPointer.localScale = Vector3.one * 120f;
                s = DOTween.Sequence();
                s.AppendInterval(0.5f);
                s.Append(handPointer.DOScale(100f, 0.2f).SetEase(Ease.OutCubic));
                s.Append(handPointer.DOScale(120f, 0.2f).SetEase(Ease.OutCubic));
                s.AppendInterval(0.2f);
                s.Append(handPointer.DOScale(100f, 0.2f).SetEase(Ease.OutCubic));
                s.Append(handPointer.DOScale(120f, 0.2f).SetEase(Ease.OutCubic));
                s.AppendInterval(0.2f);
                s.Append(handPointer.DOScale(100f, 0.2f).SetEase(Ease.OutCubic));
                s.Append(handPointer.DOScale(120f, 0.2f).SetEase(Ease.OutCubic));
                s.AppendInterval(0.5f);
                s.SetLoops(-1, LoopType.Restart).SetId(highlightTweenId);
            }
        }
    }

    /// <summary>
    /// Marks a use so the matching BoosterUseEnd resets the bar.
    /// </summary>
    public void BoosterUseStart()
    {
        boosterUsed = true;
    }

    void OnDestroy()
    {
        // Stops the looping highlight tweens so they don't keep driving objects after this one is
        // destroyed.
        DOTween.Kill(highlightTweenId, false);
    }

    ParticleSystem postFillPS;

    /// <summary>
    /// Without a prior BoosterUseStart this does nothing. A second end call after one start also
    /// does nothing, because the flag is cleared.
    /// </summary>
    public void BoosterUseEnd(int maxEnergy)
    {
        if (boosterUsed)
        {
            boosterUsed = false;
            SetEnergy(0, maxEnergy);
            SetState(BoosterState.EnergyBar);
        }
    }

    public void SetInteractable(bool interactable)
    {
        this.interactable = interactable;
        // Applied straight to the button as well. SetActivateButton later combines the flag with
        // the button's visibility.
        activateButton.interactable = interactable;
    }

    /// <summary>
    /// The sequence is built and left to play on its own. With playUnlock, the lock animation runs
    /// from time 0, then the state becomes BeforeBoosterReveal, followed by a 0.01 s gap. Next the
    /// card is unhidden, its renderers are reset to white, the bar is shown, and the card's reveal
    /// plays.
    /// </summary>
    public void RevealBoosterCard(bool playShort, bool playUnlock)
    {
        var seq = DOTween.Sequence();

        if (playUnlock)
        {
            seq.Insert(0, UnlockBoosterBar());

            seq.AppendCallback(() => {
                SetState(BoosterState.BeforeBoosterReveal);
            });
            seq.AppendInterval(0.01f);
        }

        seq.AppendCallback(() => {
            hidden = false;
            var renderers = boosterCard.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                renderer.material.color = Color.white;
            }
            SetEnergyBar(active: true, showTextAndFill: true);
        });
        seq.Append(boosterCard.RevealMatchStart(isLeft, playShort));
        // Duration(true) covers the whole sequence so far. Inserting at 0.2 s before its end makes
        // the icon finish shrinking and moving into place together with the card reveal.
        seq.Insert(seq.Duration(true) - 0.2f, pieceIcon.transform.DOScale(pieceIconTargetScale, 0.2f).SetEase(Ease.OutExpo));
        seq.Insert(seq.Duration(true) - 0.2f, pieceIcon.transform.DOLocalMove(new Vector3((isLeft ? -1 : 1) * pieceIconTargetPosition.x, pieceIconTargetPosition.y), 0.2f).SetEase(Ease.OutBack, 1));
    }

    /// <summary>
    /// Shakes the lock ±5 units five times at 0.05 s per move, which takes 0.5 s. At 0.5 s both
    /// halves fly apart, rotate ±220°, and fade over 1 s, so the sequence lasts about 1.5 s.
    /// </summary>
    Sequence UnlockBoosterBar()
    {
        Debug.Log("UnlockBoosters");
        Transform lockImage = transform.Find("Locked");
        Sequence sequence = DOTween.Sequence();

        // Set Image active and starting position
        transform.Find("Locked").gameObject.SetActive(true);

        Image leftImage = transform.Find("Locked/Left").GetComponent<Image>();
        Image rightImage = transform.Find("Locked/Right").GetComponent<Image>();

        float initialX = lockImage.localPosition.x;

        float moveAmount = 5f;
        float timePerMove = 0.05f;

        // The Locked state is applied at time 0, when the sequence starts, so the lock and the
        // hidden icon are in place before the shake.
        sequence.InsertCallback(0, () => {
            SetState(BoosterState.Locked);
        });

        // Shake.
        int playCount = 5;
        for (int i = 0; i < playCount; ++i)
        {
            sequence.Append(lockImage.DOLocalMoveX(initialX - moveAmount, timePerMove));
            sequence.Append(lockImage.DOLocalMoveX(initialX + moveAmount, timePerMove));
        }

        // 0.05 × 10 = 0.5 s, which is exactly when the five shakes end.
        float timePerBurst = timePerMove * 10;
        float timeBurst = 1f;

        Vector3 leftEndPos = new Vector3(-258, 203);
        Vector3 leftEndRotation = new Vector3(0, 0, -220);

        Vector3 rightEndPos = new Vector3(332, 228);
        Vector3 rightEndRotation = new Vector3(0, 0, 220);

        sequence.Insert(timePerBurst, leftImage.transform.DOLocalMove(leftEndPos, timeBurst).SetEase(Ease.OutExpo));
        sequence.Insert(timePerBurst, leftImage.transform.DORotate(leftEndRotation, timeBurst).SetEase(Ease.OutExpo));
        sequence.Insert(timePerBurst, leftImage.DOFade(0, timeBurst).SetEase(Ease.Linear));

        sequence.Insert(timePerBurst, rightImage.transform.DOLocalMove(rightEndPos, timeBurst).SetEase(Ease.OutExpo));
        sequence.Insert(timePerBurst, rightImage.transform.DORotate(rightEndRotation, timeBurst).SetEase(Ease.OutExpo));
        sequence.Insert(timePerBurst, rightImage.DOFade(0, timeBurst).SetEase(Ease.Linear));

        // The sound and the effect fire as the halves burst. The effect is destroyed after 3 s.
        sequence.InsertCallback(timePerBurst, () => {
            SoundsManager.PlaySound(SFX.SFX_BOMB_PIECE_ACTIVATED, 0f, 0.9f);                
            var explosion = PrefabManager.InstantiatePrefab(PrefabTypes.OnBoardingPrefabs.LockFx);
            explosion.transform.position = lockImage.position;
            Destroy(explosion, 3f);
        });

        return sequence;
    }
}
