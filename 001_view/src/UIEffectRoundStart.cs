/*
 * Plays the round-start banner animation as one DOTween Sequence whose timings, target values and
 * eases come from a per-variant AnimationSequenceParams prefab loaded from Resources. Show first
 * calls Init to put every banner element into its starting pose for the variant. It then picks
 * which round text and move text are visible and spawns a particle effect plus one MoveRefill per
 * move slot of both players. Finally it inserts tweens and callbacks at the named parameter times.
 * Listeners get MoveRefilled per refill, ReadyForTurnStart half a second before the "wait for turn
 * start" time, WaitingForTurnStart at that time and Done at the end. Awake must have run before
 * Show, since it caches the child objects and their layout positions.
 */
using System;
using DG.Tweening;
using System.Collections.Generic;
using services;
using UnityEngine;
using UnityEngine.UI;
using utils;
using TMPro;

public class UIEffectRoundStart : MonoBehaviour
{
    /// <summary>
    /// Selects the starting pose (Long or Short init), the timing prefab name, and whether refills
    /// fly from the banner to the move slots, which happens only for TwoLinesLongParticles.
    /// </summary>
    public enum Variant
    {
        TwoLinesLongParticles   = 0,
        TwoLinesLong            = 1,
        TwoLinesShort           = 2,
    }

    Image back;
    Transform content;
    Image separator;
    TMP_Text roundText;
    TMP_Text yourMoveText;
    TMP_Text opponentsMoveText;
    TMP_Text finalRoundText;
    CanvasGroup finalRoundGlow;
    TMP_Text tieBreakerText;
    TMP_Text waitingForOpponentText;
    Image finalRoundSeparatorTop;
    Image finalRoundSeparatorBottom;
    Transform moveRefillContainer;

    /// <summary>
    /// Set by Show to !leftStarts; only then does Update fade in the waiting-for-opponent text.
    /// </summary>
    bool isShowingAsOpponent;
    /// <summary>
    /// Zero means "not waiting". The wait callback sets it to Time.time, and Init or Update's
    /// fade-in resets it to zero.
    /// </summary>
    public float waitStartTime;

    /// <summary>
    /// Captured in Awake from the scene layout before any Init moves the elements, so every Init
    /// can restore these original heights.
    /// </summary>
    float roundTextLayoutPositionY;
    float moveTextLayoutPositionY;
    float finalRoundSeparatorLayoutPositionY;

    /// <summary>
    /// Y values the tweens move toward. In the Long pose the round text starts at zero and is
    /// lifted to this value.
    /// </summary>
    float roundTextTargetPositionY;
    float finalRoundSeparatorTargetPositionY;

    /// <summary>
    /// True only for TwoLinesLongParticles; it decides the refill start position, the MoveRefill
    /// variant and whether move tweens are added.
    /// </summary>
    bool showMoveRefillMoveToPosition;
	AnimationSequenceParams sequenceParams;

    /// <summary>
    /// Each value is appended to "Prefabs/SequenceParams/" in Init to load that variant's timing
    /// prefab.
    /// </summary>
    Dictionary<Variant, string> variantToResourceName = new Dictionary<Variant, string>
    {
        { Variant.TwoLinesLongParticles, "RoundStart_TwoLinesLongParticles" },
        { Variant.TwoLinesLong,          "RoundStart_TwoLinesLong" },
        { Variant.TwoLinesShort,         "RoundStart_TwoLinesShort" },
    };

    #region Events
    /// <summary>
    /// Arguments are the refill's index in the ordered list and the total count. For example, with
    /// 3 moves per player the indices run 0 to 5 and the count is 6.
    /// </summary>
    public event Action<int, int> MoveRefilled;
    public event Action ReadyForTurnStart;
    public event Action WaitingForTurnStart;
    public event Action Done;
    #endregion

    /// <summary>
    /// Looks up children by exact name under this object and under Content, so renaming any child
    /// breaks these lookups.
    /// </summary>
    void Awake()
    {
        back = transform.Find("Back").GetComponent<Image>();
        content = transform.Find("Content");
        separator = content.Find("Separator").GetComponent<Image>();
        roundText = content.Find("RoundText").GetComponent<TMP_Text>();
        yourMoveText = content.Find("YourMoveText").GetComponent<TMP_Text>();
        opponentsMoveText = content.Find("OpponentsMoveText").GetComponent<TMP_Text>();
        finalRoundText = content.Find("FinalRoundText").GetComponent<TMP_Text>();
        finalRoundGlow = content.Find("FinalRoundGlow").GetComponent<CanvasGroup>();
        tieBreakerText = content.Find("TieBreakerText").GetComponent<TMP_Text>();
        finalRoundSeparatorTop = content.Find("FinalRoundSeparatorTop").GetComponent<Image>();
        finalRoundSeparatorBottom = content.Find("FinalRoundSeparatorBottom").GetComponent<Image>();
        moveRefillContainer = transform.Find("MoveRefillContainer");
        waitingForOpponentText = content.Find("WaitingForOpponentText").GetComponent<TMP_Text>();

        // Read before anything is moved, so these are the positions the scene was authored with.
        roundTextLayoutPositionY = roundText.transform.localPosition.y;
        moveTextLayoutPositionY = yourMoveText.transform.localPosition.y;
        finalRoundSeparatorLayoutPositionY = finalRoundSeparatorTop.transform.localPosition.y;

        // Test mode keeps the object active so the Inspector flags in Update can drive it.
        if (isTest == false)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Long pose: the back and the round, final-round and tie-breaker texts are flattened to zero
    /// height. The move texts are shrunk to zero, the separators are transparent and the round text
    /// is centred, so the tweens grow each element into place.
    /// </summary>
    void InitForTwoLinesLong()
    {
        back.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
        content.localScale = Vector3.one;
        roundText.transform.localScale = tieBreakerText.transform.localScale = finalRoundText.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
        yourMoveText.transform.localScale = opponentsMoveText.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
        separator.color = new Color(1, 1, 1, 0);
        roundText.transform.localPosition = Vector3.zero;
        roundTextTargetPositionY = roundTextLayoutPositionY;
        yourMoveText.transform.localPosition = opponentsMoveText.transform.localPosition = moveTextLayoutPositionY * Vector3.up;
        finalRoundText.transform.localPosition = tieBreakerText.transform.localPosition = Vector3.zero;
        // Both final-round separators start at the centre; the final-round tweens spread them to
        // plus and minus the target Y.
        finalRoundSeparatorTop.transform.localPosition = finalRoundSeparatorBottom.transform.localPosition = Vector3.zero;
        finalRoundSeparatorTop.color = finalRoundSeparatorBottom.color = new Color(1, 1, 1, 0);
        finalRoundSeparatorTargetPositionY = finalRoundSeparatorLayoutPositionY;
        finalRoundGlow.gameObject.SetActive(true);
        finalRoundGlow.alpha = 0.0f;
    }

    /// <summary>
    /// Short pose: the whole Content is flattened instead, while its texts sit at full scale on
    /// their layout positions. The "content scale" tweens therefore reveal everything at once, and
    /// the glow is switched off.
    /// </summary>
    void InitForTwoLinesShort()
    {
        back.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
        content.localScale = new Vector3(1.0f, 0.0f, 1.0f);
        roundText.transform.localScale = tieBreakerText.transform.localScale = finalRoundText.transform.localScale = Vector3.one;
        yourMoveText.transform.localScale = opponentsMoveText.transform.localScale = Vector3.one;
        separator.color = new Color(1, 1, 1, 0);
        finalRoundGlow.gameObject.SetActive(false);
        roundText.transform.localPosition = roundTextLayoutPositionY * Vector3.up;
        yourMoveText.transform.localPosition = opponentsMoveText.transform.localPosition = moveTextLayoutPositionY * Vector3.up;
    }

    /// <summary>
    /// Shared setup for every Show. It applies the variant pose, activates the object, clears the
    /// wait timer and instantiates a fresh timing-parameter object parented under this banner.
    /// </summary>
    void Init(Variant variant)
    {
        switch (variant)
        {
            case Variant.TwoLinesLongParticles:
                InitForTwoLinesLong();
                showMoveRefillMoveToPosition = true;
                break;
            case Variant.TwoLinesLong:
                InitForTwoLinesLong();
                showMoveRefillMoveToPosition = false;
                break;
            case Variant.TwoLinesShort:
                InitForTwoLinesShort();
                showMoveRefillMoveToPosition = false;
                break;
        }
        gameObject.SetActive(true);
        waitStartTime = 0;
        // Hidden here; Update fades it in only after a two-second wait as opponent.
        waitingForOpponentText.color = new Color(1, 1, 1, 0);
        // The loaded prefab's AnimationSequenceParams indexer supplies the named TweenParams used
        // throughout Show.
        sequenceParams = (Instantiate(Resources.Load("Prefabs/SequenceParams/" + variantToResourceName[variant])) as GameObject).GetComponent<AnimationSequenceParams>();
        sequenceParams.transform.SetParent(transform);
    }

    /// <summary>
    /// Builds and returns the sequence, so the caller holds the Sequence and can control or chain
    /// it. Calling it again starts from a fresh Init and new effect instances.
    /// </summary>
    public Sequence Show(bool leftStarts, int round, bool isLastRound, bool isTieBreaker, Variant variant)
    {
        Init(variant);

        isShowingAsOpponent = !leftStarts;

        // Tie-breaker takes priority over final round, which takes priority over the normal round.
        // For example, isLastRound true with isTieBreaker false selects finalRoundText.
        TMP_Text activeRoundText = isTieBreaker ? tieBreakerText : (isLastRound ? finalRoundText : roundText);
        roundText.gameObject.SetActive(!isLastRound);
        finalRoundText.gameObject.SetActive(isLastRound && !isTieBreaker);
        tieBreakerText.gameObject.SetActive(isTieBreaker);
        finalRoundSeparatorTop.gameObject.SetActive(isLastRound);
        finalRoundSeparatorBottom.gameObject.SetActive(isLastRound);
        if (!isLastRound)
        {
            // The round is zero-based for display, so round 0 shows "ROUND 1". Final and
            // tie-breaker texts keep their authored text.
            activeRoundText.text = string.Format("ROUND {0}", round + 1);
        }
        // The voice clip for normal rounds is found by name: round 2 parses "VO_ROUND_3".
        // Enum.Parse throws ArgumentException when the SFX enum has no member with that name.
        SFX roundSFX = isTieBreaker ? SFX.VO_TIE_BREAKER : (isLastRound ? SFX.VO_ROUND_FINAL : (SFX) Enum.Parse(typeof(SFX), string.Format("VO_ROUND_{0}", round + 1)));

        yourMoveText.gameObject.SetActive(leftStarts);
        opponentsMoveText.gameObject.SetActive(!leftStarts);
        Transform activeMoveText = leftStarts ? yourMoveText.transform : opponentsMoveText.transform;

        // The particle colour follows the side that starts.
        utils.PrefabTypes.Effects roundStartPSType = leftStarts ? PrefabTypes.Effects.RoundStartPSBlue : PrefabTypes.Effects.RoundStartPSRed;
        ParticleSystem roundStartPS = PrefabManager.InstantiatePrefab<ParticleSystem>(roundStartPSType);
        roundStartPS.transform.SetParent(moveRefillContainer, true);

        // Left player's slots are added first, then the right player's, and the positions list
        // stays index-aligned with the refills.
        List<MoveRefill> moveRefills = new List<MoveRefill>();
        List<Vector3> moveRefillPositions = new List<Vector3>();
        foreach (Transform moveTransform in GameUI.PlayerLeft.Moves.transform)
        {
            moveRefills.Add(PrefabManager.InstantiatePrefab<MoveRefill>(PrefabTypes.Effects.MoveRefillBlue));
            moveRefillPositions.Add(moveTransform.position);
        }
        foreach (Transform moveTransform in GameUI.PlayerRight.Moves.transform)
        {
            moveRefills.Add(PrefabManager.InstantiatePrefab<MoveRefill>(PrefabTypes.Effects.MoveRefillRed));
            moveRefillPositions.Add(moveTransform.position);
        }
        // Reversing both lists puts the starting player's refills first. With 3+3 moves, index 0
        // becomes the right player's last slot.
        if (!leftStarts)
        {
            moveRefillPositions.Reverse();
            moveRefills.Reverse();
        }
        for (int i = 0; i < moveRefillPositions.Count; i++)
        {
            MoveRefill moveRefill = moveRefills[i];
            moveRefill.Init(showMoveRefillMoveToPosition ? MoveRefill.Variant.RoundStartLong : MoveRefill.Variant.RoundStartShort);
            moveRefill.transform.SetParent(moveRefillContainer, true);
            if (showMoveRefillMoveToPosition)
            {
                // Flying refills start on the banner's height, with x scaled by the ratio
                // parameter. For example, a ratio of 0.5 and a slot at x 4 gives a start at x 2;
                // the z coordinate is 0.
                moveRefill.transform.position = new Vector3(sequenceParams["move positions offset ratio"].floatValue * moveRefillPositions[i].x, back.transform.position.y);
            } else {
                moveRefill.transform.position = moveRefillPositions[i];
            }
            // Each refill starts invisible at zero scale until its show tween is reached.
            moveRefill.transform.localScale = Vector3.zero;
        }

        // Targeting the banner's GameObject lets DOTween calls that take a target address this
        // sequence by that object.
        var sequence = DG.Tweening.DOTween.Sequence().SetTarget(gameObject);

        // Each named parameter is optional: when the lookup returns null, its tween and attached
        // sounds are skipped. start is the insertion time, floatValue the end value, and
        // easeParams feed the ease overshoot and period.
        TweenParams curTw = sequenceParams["back scale up half"]; if (curTw != null) sequence.Insert(curTw.start, back.transform.DOScaleY(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        if (curTw != null) sequence.InsertCallback(curTw.start, () => { SoundsManager.PlaySound(isLastRound ? SFX.UI_ROUND_START_INFO_EXPANDS : SFX.UI_ROUND_START_INFO_EXPANDS, 0, 0.9f); });
        if (curTw != null) sequence.InsertCallback(curTw.start, () => { SoundsManager.PlaySound(roundSFX, 0, 0.9f); });

        curTw = sequenceParams["back scale up full"];   if (curTw != null) sequence.Insert(curTw.start, back.transform.DOScaleY(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        if (curTw != null && variant == Variant.TwoLinesShort) sequence.InsertCallback(curTw.start, () => { SoundsManager.PlaySound(SFX.UI_ROUND_START_INFO_EXPANDS, 0, 0.9f); });
        if (curTw != null)
        {
            SFX playerTurnSFX = leftStarts ? SFX.UI_ROUND_START_CHIMES : SFX.UI_ROUND_START_CHIMES;
            // Short variant plays the round voice when the back reaches full size and the chime
            // 1.3 seconds later; other variants play the chime at that moment.
            if (variant == Variant.TwoLinesShort)
            {
                sequence.InsertCallback(curTw.start, () => { SoundsManager.PlaySound(roundSFX, 0, 0.9f); });
                sequence.InsertCallback(curTw.start + 1.3f, () => { SoundsManager.PlaySound(playerTurnSFX, 0, 0.9f); });
            }
            else
            {
                sequence.InsertCallback(curTw.start, () => { SoundsManager.PlaySound(playerTurnSFX, 0, 0.9f); });
            }
        }

        curTw = sequenceParams["back scale down half"]; if (curTw != null) sequence.Insert(curTw.start, back.transform.DOScaleY(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        if (curTw != null) sequence.InsertCallback(curTw.start, () => { SoundsManager.PlaySound(SFX.UI_ROUND_START_CHIMES, 0, 0.9f); });

        curTw = sequenceParams["back scale down full"]; if (curTw != null) sequence.Insert(curTw.start, back.transform.DOScaleY(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));

        // Up to four successive Content height stages, each skipped when its parameter is absent.
        curTw = sequenceParams["content scale 1"];  if (curTw != null) sequence.Insert(curTw.start, content.transform.DOScaleY(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        curTw = sequenceParams["content scale 2"];  if (curTw != null) sequence.Insert(curTw.start, content.transform.DOScaleY(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        curTw = sequenceParams["content scale 3"];  if (curTw != null) sequence.Insert(curTw.start, content.transform.DOScaleY(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        curTw = sequenceParams["content scale 4"];  if (curTw != null) sequence.Insert(curTw.start, content.transform.DOScaleY(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));

        curTw = sequenceParams["round text scale 1"];   if (curTw != null) sequence.Insert(curTw.start, activeRoundText.transform.DOScale(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        curTw = sequenceParams["round text scale 2"];   if (curTw != null) sequence.Insert(curTw.start, activeRoundText.transform.DOScale(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        // Moves to the stored target Y rather than the parameter's floatValue.
        curTw = sequenceParams["round text move 1"];    if (curTw != null) sequence.Insert(curTw.start, activeRoundText.transform.DOLocalMoveY(roundTextTargetPositionY, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));

        curTw = sequenceParams["move text scale 1"];    if (curTw != null) sequence.Insert(curTw.start, activeMoveText.DOScale(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        curTw = sequenceParams["move text scale 2"];    if (curTw != null) sequence.Insert(curTw.start, activeMoveText.DOScale(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));

        // Despite the parameter name, this animates the separator's alpha toward floatValue.
        curTw = sequenceParams["separator scale"]; if (curTw != null) sequence.Insert(curTw.start, separator.DOFade(curTw.floatValue, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        
        // Final-round extras reuse the back tween timings. The glow flashes in over 0.3s and out
        // over 1.7s. The separators spread from the centre to plus and minus the target while
        // fading in, then move to twice the target while fading out. For a target of 40, the top
        // goes 0 to 40 to 80 and the bottom 0 to -40 to -80.
        if (isLastRound)
        {
            curTw = sequenceParams["back scale up half"];
            if (curTw != null) sequence.Insert(curTw.start, finalRoundGlow.DOFade(1.0f, 0.3f).SetEase(Ease.OutExpo));
            if (curTw != null) sequence.Insert(curTw.start + 0.3f, finalRoundGlow.DOFade(0.0f, 1.7f).SetEase(Ease.InOutSine));
            if (curTw != null) sequence.Insert(curTw.start, finalRoundSeparatorTop.transform.DOLocalMoveY(finalRoundSeparatorTargetPositionY, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
            if (curTw != null) sequence.Insert(curTw.start, finalRoundSeparatorTop.DOFade(1.0f, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
            if (curTw != null) sequence.Insert(curTw.start, finalRoundSeparatorBottom.transform.DOLocalMoveY(-finalRoundSeparatorTargetPositionY, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
            if (curTw != null) sequence.Insert(curTw.start, finalRoundSeparatorBottom.DOFade(1.0f, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));

            curTw = sequenceParams["back scale up full"];
            if (curTw != null) sequence.Insert(curTw.start, activeRoundText.transform.DOScale(0.8f, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
            if (curTw != null) sequence.Insert(curTw.start, finalRoundSeparatorTop.DOFade(0.0f, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
            if (curTw != null) if (curTw != null) sequence.Insert(curTw.start, finalRoundSeparatorTop.transform.DOLocalMoveY(2.0f * finalRoundSeparatorTargetPositionY, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
            if (curTw != null) sequence.Insert(curTw.start, finalRoundSeparatorBottom.DOFade(0.0f, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
            if (curTw != null) sequence.Insert(curTw.start, finalRoundSeparatorBottom.transform.DOLocalMoveY(-2.0f * finalRoundSeparatorTargetPositionY, curTw.duration).SetEase(curTw.ease, curTw.easeParams.x, curTw.easeParams.y));
        }

        // These parameters are used only for their floatValue as times and are read without a null
        // check.
        sequence.InsertCallback(sequenceParams["back PS start"].floatValue, roundStartPS.Play);
        sequence.InsertCallback(sequenceParams["back PS stop"].floatValue, roundStartPS.Stop);
        for (int i = 0; i < moveRefills.Count; i++)
        {
            MoveRefill moveRefill = moveRefills[i];
            // Copies i so each closure reports its own index, not the loop's final value.
            int localIndex = i;
            moveRefill.MoveRefilled += () =>
            {
                if (MoveRefilled != null)
                {
                    MoveRefilled(localIndex, moveRefills.Count);
                }
            };
            // Refills appear staggered. With show 0.5 and interval 0.1, refill 3 appears at 0.8.
            float showTime = sequenceParams["move refill show"].floatValue + i * sequenceParams["move refill show interval"].floatValue;
            sequence.Insert(showTime, moveRefill.Show());
            if (showMoveRefillMoveToPosition)
            {
                if (i == 0)
                {
					// The light-up sound is added once, for the first refill, 1.4 seconds after it
					// appears.
					sequence.InsertCallback(showTime + 1.4f, () => { SoundsManager.PlaySound(SFX.UI_ROUND_START_SHORT_ALL_MOVES_LIGHT_UP, 0, 0.9f); });
                }
                var pos = moveRefillPositions[i];
                // Travel time is fixed at one second, and the start times are staggered the same
                // way as the show times.
                var moveTween = moveRefill.MoveToPosition(pos, 1.0f);
                float moveTime = sequenceParams["move refill move"].floatValue + i * sequenceParams["move refill move interval"].floatValue;
                sequence.Insert(moveTime, moveTween);
            } else if (i == 0)
            {
                sequence.InsertCallback(showTime, () => { SoundsManager.PlaySound(SFX.UI_ROUND_START_SHORT_ALL_MOVES_LIGHT_UP, 0, 0.9f); });
            }
        }

        // Fires half a second before the waiting point so listeners can prepare the turn.
        sequence.InsertCallback(sequenceParams["wait for turn start"].floatValue - 0.5f, () => { if (ReadyForTurnStart != null) { ReadyForTurnStart(); } });

        // Records the time this point was reached so Update can show the waiting text once two
        // seconds have passed.
        sequence.InsertCallback(sequenceParams["wait for turn start"].floatValue, () => { 
            Debug.Log("Sequence callback: WaitingForTurnStart (pausing here)");
            waitStartTime = Time.time;
            if (WaitingForTurnStart != null)
            {
                WaitingForTurnStart();
            }
        });

		// Captured by the closure below so Done fires at most once per Show, even if the sequence
		// reaches its end again.
		bool doneCallbackCalled = false;
        // Placed at the sequence's length at the moment it is added, after everything inserted
        // above.
        sequence.AppendCallback(() => { 
            Debug.LogFormat("Sequence callback: Done() ( doneCallbackCalled = {0} )", doneCallbackCalled);
            if (Done != null && !doneCallbackCalled)
            {
				doneCallbackCalled = true;
                Done();
            }
		});

        // Destroys the particle system and all refills one second after the cleanup time, then
        // hides the banner unless in test mode.
        sequence.InsertCallback(sequenceParams["cleanup"].floatValue, () =>
        {
            Debug.Log("Sequence callback: cleanup");
            Destroy(roundStartPS.gameObject, 1);
            foreach (MoveRefill moveRefill in moveRefills)
            {
                Destroy(moveRefill.gameObject, 1);
            }
            if (isTest == false)
            {
                gameObject.SetActive(false);
            }
        });
        return sequence;
    }

    /// <summary>
    /// Drives the delayed waiting text and the Inspector test flags.
    /// </summary>
    void Update()
    {
        if (isShowingAsOpponent)
        {
            // The waitStartTime > 0 check stops the fade until the wait callback has run. Zeroing
            // the timer makes the fade happen only once.
            if (Time.time - waitStartTime > 2.0f && waitStartTime > 0)
            {
                waitStartTime = 0;
                waitingForOpponentText.DOFade(1.0f, 0.2f);
            }
        }

		// One-shot Inspector flags: each triggers once and clears itself.
		if (reset) 
		{
			Init (variant);
			reset = false;
		}

		if (show) 
		{
			Show (leftStarts, roundNumber, finalRound, tieBreaker, variant);
			show = false;
		}
	}
	
	/// <summary>
	/// For test purposes only.
	/// </summary>
	public int roundNumber;
	
	/// <summary>
	/// Also keeps the banner active after Awake and after cleanup.
	/// </summary>
	public bool isTest;
	
	public bool leftStarts;
	
	public bool finalRound;
	
	public bool tieBreaker;

	public Variant variant;

	/// <summary>
	/// When set, the next Update re-applies Init with the test variant.
	/// </summary>
	public bool reset;

	/// <summary>
	/// When set, the next Update runs Show with the test fields above.
	/// </summary>
	public bool show;
}
