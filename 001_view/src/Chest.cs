/*
 * Drives a chest's animations with DOTween: entering, jumps, shakes, bounces, lid-blowing open,
 * and a preview drop where boosters spread out. Awake caches the child transforms and each
 * booster's rest pose. InitOpen or InitPreview resets the hierarchy to the pose that the matching
 * sequence builders animate from. Each public builder returns a Sequence for the caller to chain
 * or join. Update lets inspector flags fire single animations and runs an idle loop of random
 * animations while random is set.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Chest : MonoBehaviour
{
    /// <summary>
    /// Parameterless builder matching the public sequence methods, so they can be stored in
    /// chestAnimations and picked at random.
    /// </summary>
    private delegate Sequence ChestAnimationSequence();

    /// <summary>
    /// Inspector triggers: Update plays the matching animation once and clears the flag in the same
    /// frame.
    /// </summary>
    public bool enter;
    public bool open;
    public bool shakeMild;
    public bool shakeStrong;
    public bool smallBounce;
    public bool smallJump;
    public bool bigJump;
    public bool smallShake;
    public bool preview;
    public bool fire;
    public bool random;
    /// <summary>
    /// The idle-loop iteration in progress; Update starts no new iteration while this is non-null,
    /// and the sequence's last callback nulls it.
    /// </summary>
    private Sequence randomSequence;
    /// <summary>
    /// Invoked once, by Update, after random is cleared and the running idle iteration has
    /// finished.
    /// </summary>
    public Action quitRandomCallBack;

    /// <summary>
    /// Set by InitOpen. Open reads it to pick the lid sound, and Update's debug triggers pass it
    /// back into InitOpen.
    /// </summary>
    private ChestTier chestTier;

    private Transform translateContainer;
    private Transform scaleContainer;
    public Transform body;
    private Transform top;
    private Transform shadow;
    private Transform previewShadow;

    private Transform boosters;
    /// <summary>
    /// Each booster's local position and Euler angles, captured in Awake by child index.
    /// InitPreview and Preview index these lists by the same child order.
    /// </summary>
    private List<Vector3> boosterTargetPositions = new List<Vector3>();
    private List<Vector3> boosterTargetRotations = new List<Vector3>();
    /// <summary>
    /// The SmallBounce sequence currently playing, so that starting another bounce can kill it
    /// instead of fighting over the scale.
    /// </summary>
    private Sequence currentBounce;

    /// <summary>
    /// The preview shadow's authored scale, read in Awake before InitPreview shrinks it; Preview
    /// grows it back to this value.
    /// </summary>
    private Vector3 previewShadowScale;

    /// <summary>
    /// Timing, in seconds, and scale, move and rotate targets for Open. The scale factors squash to
    /// 1.2 by 0.8, then stretch to 0.8 by 1.2.
    /// </summary>
    private static readonly float openPreJumpDuration = 0.5f;
    private static readonly float openJumpDuration = 0.1f;
    private static readonly float openPostJumpDuration = 0.5f;
    private static readonly float openPreJumpXScale = 1.2f;
    private static readonly float openPreJumpYScale = 0.8f;
    private static readonly float openJumpXScale = 0.8f;
    private static readonly float openJumpYScale = 1.2f;
    private static readonly float openJumpMoveY = 1f;
    private static readonly float openBlowTopDuration = 1.5f;
    private static readonly float openBlowTopMoveY = 36f;
    private static readonly float openBlowTopRotate = 30f;

    /// <summary>
    /// Shared by every hop of ShakeJumpSequence. The three post-jump durations are used in order,
    /// for the first, second and third hop.
    /// </summary>
    private static readonly float shakeJumpDuration = 0.1f;
    private static readonly float shakeJumpXScale = 0.9f;
    private static readonly float shakeJumpYScale = 1.1f;
    private static readonly float shakePostJump1Duration = 0.1f;
    private static readonly float shakePostJump2Duration = 0.07f;
    private static readonly float shakePostJump3Duration = 0.15f;

    private static readonly float shakeMildJump1MoveY = 0.5f;
    private static readonly float shakeMildJump1MoveX = 0.2f;
    private static readonly float shakeMildJump1Rotate = 10f;
    private static readonly float shakeMildJump2MoveY = 0.4f;
    private static readonly float shakeMildJump2MoveX = -0.1f;
    private static readonly float shakeMildJump2Rotate = -8f;
    private static readonly float shakeMildJump3MoveY = 0.3f;
    private static readonly float shakeMildJump3MoveX = 0.12f;
    private static readonly float shakeMildJump3Rotate = 6f;

    private static readonly float shakeStrongJump1MoveY = 0.5f;
    private static readonly float shakeStrongJump1MoveX = -0.3f;
    private static readonly float shakeStrongJump1Rotate = 15f;
    private static readonly float shakeStrongJump2MoveY = 0.4f;
    private static readonly float shakeStrongJump2MoveX = 0.3f;
    private static readonly float shakeStrongJump2Rotate = -10f;
    private static readonly float shakeStrongJump3MoveY = 0.3f;
    private static readonly float shakeStrongJump3MoveX = 0.12f;
    private static readonly float shakeStrongJump3Rotate = 6f;

    private static readonly float smallBounceInDuration = 0.2f;
    private static readonly float smallBounceOutDuration = 0.2f;
    private static readonly float smallBounceXScale = 1.1f;
    private static readonly float smallBounceYScale = 0.9f;
    private static readonly Ease smallBounceInEase = Ease.InBack;
    private static readonly Ease smallBounceOutEase = Ease.OutBack;
    private static readonly float smallBounceOutBackOvershoot = 3f;

    private static readonly float smallJumpPreJumpDuration = 0.15f;
    private static readonly float smallJumpDuration = 0.1f;
    private static readonly float smallJumpPostJumpDuration = 0.3f;
    private static readonly float smallJumpPreJumpXScale = 1.05f;
    private static readonly float smallJumpPreJumpYScale = 0.95f;
    private static readonly float smallJumpXScale = 0.9f;
    private static readonly float smallJumpYScale = 1.1f;
    private static readonly float smallJumpMoveY = 0.4f;

    private static readonly float bigJumpPreJumpDuration = 0.2f;
    private static readonly float bigJumpDuration = 0.2f;
    private static readonly float bigJumpPostJumpDuration = 0.4f;
    private static readonly float bigJumpPreJumpXScale = 1.05f;
    private static readonly float bigJumpPreJumpYScale = 0.95f;
    private static readonly float bigJumpXScale = 0.9f;
    private static readonly float bigJumpYScale = 1.1f;
    private static readonly float bigJumpMoveY = 1.2f;

    /// <summary>
    /// The preview starts previewInitialY units above rest at zero scale and lands over
    /// previewMoveYDuration.
    /// </summary>
    private static readonly float previewJumpDuration = 0.4f;
    private static readonly float previewJumpPostJumpDuration = 0.3f;
    private static readonly float previewJumpPostScaleOvershoot = 5f;
    private static readonly float previewJumpXScale = 0.9f;
    private static readonly float previewJumpYScale = 1.1f;
    private static readonly float previewInitialY = 3f;
    private static readonly float previewMoveYDuration = 0.4f;

    /// <summary>
    /// Start times, in seconds from the start of the Preview sequence, for the shadow, boosters and
    /// particle effects.
    /// </summary>
    private static readonly float previewShadowInsertTime = 0.1f;
    private static readonly float previewShadowScaleDuration = 0.3f;
    private static readonly float previewBoostersInsertTime = 0.5f;
    private static readonly float previewIdlePSInsertTime = 0.5f;
    private static readonly float previewImpactPSInsertTime = 0.4f;

    private static readonly float smallShakeDuration = 0.06f;
    private static readonly float smallShakeAngle = -0.8f;
    private static readonly float smallShakeX = 0.1f;

    private static readonly float fireDownDuration = 0.3f;
    private static readonly float fireUpDuration = 0.1f;
    private static readonly float fireDownXScale = 1.2f;
    private static readonly float fireDownYScale = 0.8f;
    private static readonly float fireUpXScale = 0.9f;
    private static readonly float fireUpYScale = 1.1f;

    /// <summary>
    /// Weighted pool for the idle loop. Duplicate entries raise an animation's chance of being
    /// picked.
    /// </summary>
    private List<ChestAnimationSequence> chestAnimations;

    private void Awake()
    {
        // The lookups assume a fixed hierarchy: TranslateContainer > ScaleContainer > Body (with
        // Top and Boosters) and Shadow, plus PreviewShadow on the root. A missing child makes a
        // later dereference throw.
        translateContainer = transform.Find("TranslateContainer");
        scaleContainer = translateContainer.Find("ScaleContainer");
        body = scaleContainer.Find("Body");
        top = scaleContainer.Find("Body/Top");
        boosters = scaleContainer.Find("Body/Boosters");
        shadow = scaleContainer.Find("Shadow");
        previewShadow = transform.Find("PreviewShadow");
        previewShadowScale = previewShadow.localScale;

        // Records the authored pose of every booster before any Init method moves them.
        for (int i = 0; i < boosters.childCount; i++)
        {
            Transform booster = boosters.GetChild(i);
            boosterTargetPositions.Add(booster.transform.localPosition);
            boosterTargetRotations.Add(booster.transform.localEulerAngles);
        }

        InitChestAnimationsList();
    }

    public Sequence Enter()
    {
        // BigJump runs while the root transform scales to 1 over 0.3s from time 0. If the root is
        // already at scale 1, the extra tween has no visible effect.
        Sequence seq = BigJump();
        seq.Insert(0, transform.DOScale(1, 0.3f).SetEase(Ease.InQuad));
        return seq;
    }

    public Sequence Open()
    {
        // jumpSeq and openSeq are combined with Append then Join, so both start at time 0. jumpSeq
        // lasts 0.5+0.1+0.5 = 1.1s and openSeq 0.5+1.5 = 2.0s.
        Sequence seq = DOTween.Sequence();
        Sequence jumpSeq = DOTween.Sequence();
        jumpSeq.Append(scaleContainer.DOScaleX(openPreJumpXScale, openPreJumpDuration).SetEase(Ease.OutSine));
        jumpSeq.Join(scaleContainer.DOScaleY(openPreJumpYScale, openPreJumpDuration).SetEase(Ease.OutSine));
        jumpSeq.Append(scaleContainer.DOScaleX(openJumpXScale, openJumpDuration).SetEase(Ease.OutExpo));
        jumpSeq.Join(scaleContainer.DOScaleY(openJumpYScale, openJumpDuration).SetEase(Ease.OutExpo));
        jumpSeq.Join(body.DOLocalMoveY(openJumpMoveY, openJumpDuration).SetEase(Ease.OutExpo));
        jumpSeq.Append(scaleContainer.DOScaleX(1, openPostJumpDuration).SetEase(Ease.OutBack, 2f));
        jumpSeq.Join(scaleContainer.DOScaleY(1, openPostJumpDuration).SetEase(Ease.OutBack, 2f));
        // The body falls in half the recovery time (0.25s) with InCubic while the scale still
        // overshoots back to 1.
        jumpSeq.Join(body.DOLocalMoveY(0, 0.5f * openPostJumpDuration).SetEase(Ease.InCubic));
        Sequence openSeq = DOTween.Sequence();
        // The wait equals the pre-jump squash, so the lid leaves exactly when the body starts its
        // upward jump.
        openSeq.AppendInterval(openPreJumpDuration);
        openSeq.AppendCallback(() =>
        {
            // Moving the lid up to the ScaleContainer detaches it from the body's jump, so it
            // flies alone. InitOpen and Update's final callback put it back under Body.
            top.parent = body.parent;
            body.Find("OpenPS").GetComponent<ParticleSystem>().Play(true);
            // Bronze is the default sound; GOLD and SILVER override it, and any other tier keeps
            // bronze.
            services.SFX sfx = services.SFX.SFX_LID_FLYING_OFF_BRONZE;
            if (chestTier == ChestTier.GOLD)
            {
                sfx = services.SFX.SFX_LID_FLYING_OFF_GOLD;
            }
            if (chestTier == ChestTier.SILVER)
            {
                sfx = services.SFX.SFX_LID_FLYING_OFF_SILVER;
            }
            services.SoundsManager.PlaySound(sfx, 0, 0.9f);
        });
        openSeq.Append(top.DOLocalMoveY(openBlowTopMoveY, openBlowTopDuration).SetEase(Ease.OutExpo));
        // Hides the lid after it reaches local Y 36; InitOpen reactivates it.
        openSeq.AppendCallback((() => { top.gameObject.SetActive(false); }));
        seq.Append(jumpSeq);
        seq.Join(openSeq);
        return seq;
    }

    public Sequence ShakeMild()
    {
        Sequence seq = DOTween.Sequence();
        // Three hops that alternate sideways and shrink in height and tilt (10, -8, 6 degrees).
        // Total length is 0.3s of hops plus 0.1+0.07+0.15, which gives 0.62s.
        seq.AppendCallback(() => { services.SoundsManager.PlaySound(services.SFX.SFX_BOX_SHAKING, 0, 0.9f); });
        seq.Append(ShakeJumpSequence(shakeMildJump1MoveX, shakeMildJump1MoveY, shakeMildJump1Rotate, shakePostJump1Duration, Ease.OutQuad));
        seq.Append(ShakeJumpSequence(shakeMildJump2MoveX, shakeMildJump2MoveY, shakeMildJump2Rotate, shakePostJump2Duration, Ease.OutQuad));
        seq.Append(ShakeJumpSequence(shakeMildJump3MoveX, shakeMildJump3MoveY, shakeMildJump3Rotate, shakePostJump3Duration, Ease.OutBack));
        return seq;
    }

    public Sequence ShakeStrong()
    {
        Sequence seq = DOTween.Sequence();
        // Same hop timing as ShakeMild, with larger sideways moves and tilts (-0.3/15, 0.3/-10,
        // 0.12/6).
        seq.AppendCallback(() => { services.SoundsManager.PlaySound(services.SFX.SFX_BOX_SHAKING, 0, 0.9f); });
        seq.Append(ShakeJumpSequence(shakeStrongJump1MoveX, shakeStrongJump1MoveY, shakeStrongJump1Rotate, shakePostJump1Duration, Ease.OutQuad));
        seq.Append(ShakeJumpSequence(shakeStrongJump2MoveX, shakeStrongJump2MoveY, shakeStrongJump2Rotate, shakePostJump2Duration, Ease.OutQuad));
        seq.Append(ShakeJumpSequence(shakeStrongJump3MoveX, shakeStrongJump3MoveY, shakeStrongJump3Rotate, shakePostJump3Duration, Ease.OutBack));
        return seq;
    }

    public Sequence SmallBounce(bool ignoreSound = false)
    {
        Sequence seq = DOTween.Sequence();
        // Runs when the sequence starts playing rather than when it is built. At that point it
        // kills any earlier bounce and registers this one. The killed bounce's own end callback
        // never runs, but currentBounce has already been replaced.
        seq.AppendCallback(() =>
        {
            if (currentBounce != null)
            {
                currentBounce.Kill();
            }

            currentBounce = seq;
        });
        seq.Append(scaleContainer.DOScaleX(smallBounceXScale, smallBounceInDuration).SetEase(smallBounceInEase));
        seq.Join(scaleContainer.DOScaleY(smallBounceYScale, smallBounceInDuration).SetEase(smallBounceInEase));
        // OutBack with overshoot 3 makes the return to scale 1 pass beyond it and settle, giving
        // the rebound.
        seq.Append(scaleContainer.DOScaleX(1, smallBounceOutDuration).SetEase(smallBounceOutEase, smallBounceOutBackOvershoot));
        seq.Join(scaleContainer.DOScaleY(1, smallBounceOutDuration).SetEase(smallBounceOutEase, smallBounceOutBackOvershoot));
        seq.AppendCallback(() =>
        {
            currentBounce = null;
        });

        return seq;
    }

    public Sequence SmallShake()
    {
        Sequence seq = DOTween.Sequence();
        // The first and last legs take half the step time, so the chest starts and ends at rest.
        // With 0.03 + 4 × 0.06 + 0.03 the shake lasts 0.30s, swinging ±0.1 in x and ±0.8 degrees
        // of tilt.
        seq.Append(translateContainer.DOLocalMoveX(smallShakeX, 0.5f * smallShakeDuration));
        seq.Join(body.DOLocalRotate(smallShakeAngle * Vector3.forward, 0.5f * smallShakeDuration));
        seq.Append(translateContainer.DOLocalMoveX(-smallShakeX, smallShakeDuration));
        seq.Join(body.DOLocalRotate(-smallShakeAngle * Vector3.forward, smallShakeDuration));
        seq.Append(translateContainer.DOLocalMoveX(smallShakeX, smallShakeDuration));
        seq.Join(body.DOLocalRotate(smallShakeAngle * Vector3.forward, smallShakeDuration));
        seq.Append(translateContainer.DOLocalMoveX(-smallShakeX, smallShakeDuration));
        seq.Join(body.DOLocalRotate(-smallShakeAngle * Vector3.forward, smallShakeDuration));
        seq.Append(translateContainer.DOLocalMoveX(smallShakeX, smallShakeDuration));
        seq.Join(body.DOLocalRotate(smallShakeAngle * Vector3.forward, smallShakeDuration));
        seq.Append(translateContainer.DOLocalMoveX(0, 0.5f * smallShakeDuration));
        seq.Join(body.DOLocalRotate(Vector3.zero, 0.5f * smallShakeDuration));
        return seq;
    }

    public Sequence Fire()
    {
        Sequence seq = DOTween.Sequence();
        // Squashes to 1.2 by 0.8, then stretches to 0.9 by 1.1. It stays on the stretched pose
        // instead of returning to scale 1.
        seq.Append(scaleContainer.DOScaleX(fireDownXScale, fireDownDuration).SetEase(Ease.OutSine));
        seq.Join(scaleContainer.DOScaleY(fireDownYScale, fireDownDuration).SetEase(Ease.OutSine));
        seq.Append(scaleContainer.DOScaleX(fireUpXScale, fireUpDuration).SetEase(Ease.OutExpo));
        seq.Join(scaleContainer.DOScaleY(fireUpYScale, fireUpDuration).SetEase(Ease.OutExpo));
        return seq;
    }

    public Sequence SmallJump()
    {
        Sequence seq = DOTween.Sequence();
        // Squash, stretch while lifting the body 0.4, then overshoot back to 1 while the body
        // falls. It lasts 0.15+0.1+0.3 = 0.55s.
        seq.Append(scaleContainer.DOScaleX(smallJumpPreJumpXScale, smallJumpPreJumpDuration).SetEase(Ease.OutSine));
        seq.Join(scaleContainer.DOScaleY(smallJumpPreJumpYScale, smallJumpPreJumpDuration).SetEase(Ease.OutSine));
        seq.Append(scaleContainer.DOScaleX(smallJumpXScale, smallJumpDuration).SetEase(Ease.OutExpo));
        seq.Join(scaleContainer.DOScaleY(smallJumpYScale, smallJumpDuration).SetEase(Ease.OutExpo));
        seq.Join(body.DOLocalMoveY(smallJumpMoveY, smallJumpDuration).SetEase(Ease.OutExpo));
        seq.Append(scaleContainer.DOScaleX(1, smallJumpPostJumpDuration).SetEase(Ease.OutBack, 2f));
        seq.Join(scaleContainer.DOScaleY(1, smallJumpPostJumpDuration).SetEase(Ease.OutBack, 2f));
        seq.Join(body.DOLocalMoveY(0, 0.5f * smallJumpPostJumpDuration).SetEase(Ease.InCubic));

        return seq;
    }

    public Sequence BigJump()
    {
        Sequence seq = DOTween.Sequence();
        // Same shape as SmallJump with a 1.2 lift. It lasts 0.2+0.2+0.4 = 0.8s.
        seq.Append(scaleContainer.DOScaleX(bigJumpPreJumpXScale, bigJumpPreJumpDuration).SetEase(Ease.OutSine));
        seq.Join(scaleContainer.DOScaleY(bigJumpPreJumpYScale, bigJumpPreJumpDuration).SetEase(Ease.OutSine));
        seq.Append(scaleContainer.DOScaleX(bigJumpXScale, bigJumpDuration).SetEase(Ease.OutExpo));
        seq.Join(scaleContainer.DOScaleY(bigJumpYScale, bigJumpDuration).SetEase(Ease.OutExpo));
        seq.Join(body.DOLocalMoveY(bigJumpMoveY, bigJumpDuration).SetEase(Ease.OutExpo));
        seq.Append(scaleContainer.DOScaleX(1, bigJumpPostJumpDuration).SetEase(Ease.OutBack, 2f));
        seq.Join(scaleContainer.DOScaleY(1, bigJumpPostJumpDuration).SetEase(Ease.OutBack, 2f));
        seq.Join(body.DOLocalMoveY(0, 0.5f * bigJumpPostJumpDuration).SetEase(Ease.InCubic));

        return seq;
    }

    private Sequence ShakeJumpSequence(float moveX, float moveY, float rotate, float postJumpDuration, Ease scaleBackEase)
    {
        // One hop: stretch, offset and tilt the body quickly, then ease scale, position and
        // rotation back to rest. Each hop starts from and ends at the rest pose, so the hops can
        // be chained.
        Sequence seq = DOTween.Sequence();
        seq.Append(scaleContainer.DOScaleX(shakeJumpXScale, shakeJumpDuration).SetEase(Ease.OutExpo));
        seq.Join(scaleContainer.DOScaleY(shakeJumpYScale, shakeJumpDuration).SetEase(Ease.OutExpo));
        seq.Join(body.DOLocalMoveY(moveY, shakeJumpDuration).SetEase(Ease.OutExpo));
        seq.Join(body.DOLocalMoveX(moveX, shakeJumpDuration).SetEase(Ease.OutExpo));
        seq.Join(body.DOLocalRotate(new Vector3(0, 0, rotate), shakeJumpDuration).SetEase(Ease.OutExpo));
        // scaleBackEase lets the last hop use OutBack for a final wobble while the earlier hops
        // settle plainly.
        seq.Append(scaleContainer.DOScaleX(1, postJumpDuration).SetEase(scaleBackEase));
        seq.Join(scaleContainer.DOScaleY(1, postJumpDuration).SetEase(scaleBackEase));
        seq.Join(body.DOLocalMoveY(0, postJumpDuration).SetEase(Ease.OutQuad));
        seq.Join(body.DOLocalMoveX(0, postJumpDuration).SetEase(Ease.OutQuad));
        seq.Join(body.DOLocalRotate(Vector3.zero, postJumpDuration).SetEase(Ease.OutQuad));

        return seq;
    }

    public void InitOpen(ChestTier chestTier)
    {
        // Resets the pose Open and the jumps animate from: lid attached to Body at its origin,
        // boosters hidden, containers at rest, ground shadow shown, preview shadow hidden.
        top.gameObject.SetActive(true);
        top.parent = body;
        top.localPosition = Vector3.zero;
        boosters.gameObject.SetActive(false);
        translateContainer.localPosition = Vector3.zero;
        scaleContainer.localScale = Vector3.one;
        shadow.gameObject.SetActive(true);
        previewShadow.gameObject.SetActive(false);
        this.chestTier = chestTier;
        // Stops every particle system under the chest and switches its GameObject off and on, so
        // effects left from an earlier animation don't carry into the next one.
        ParticleSystem[] allPS = transform.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in allPS)
        {
            ps.Stop();
            ps.gameObject.SetActive(false);
            ps.gameObject.SetActive(true);
        }
    }

    public void InitPreview()
    {
        // Sets the starting pose Preview animates from: chest raised 3 units and scaled to zero,
        // lid hidden, boosters shown, ground shadow off, preview shadow transparent at 0.2 scale.
        // Call it before Preview.
        top.gameObject.SetActive(false);
        boosters.gameObject.SetActive(true);
        translateContainer.localPosition = previewInitialY * Vector3.up;
        scaleContainer.localScale = Vector3.zero;
        shadow.gameObject.SetActive(false);
        previewShadow.gameObject.SetActive(true);
        previewShadow.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        previewShadow.localScale = 0.2f * Vector3.one;
        for (int i = 0; i < boosters.childCount; i++)
        {
            Transform booster = boosters.GetChild(i);
            // Starts each booster at the midpoint between its rest position and (0, 0.7, 0). For
            // example, a rest position of (1, 0, 0) starts at (0.5, 0.35, 0).
            booster.transform.localPosition = 0.5f * boosterTargetPositions[i] + 0.5f * new Vector3(0, 0.7f);
            float angle = boosterTargetRotations[i].z;
            // Halves the signed tilt, since localEulerAngles gives 0 to 360. A 40-degree tilt
            // becomes 20, and 340 (that is, -20) becomes 0.5 × 700 = 350 (that is, -10), so no
            // booster swings the long way around.
            float halfAngle = angle < 180
                ? 0.5f * angle
                : 0.5f * (360f + angle);
            booster.transform.localEulerAngles = new Vector3(0, 0, halfAngle);
        }
        ParticleSystem[] allPS = transform.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in allPS)
        {
            ps.Stop();
            ps.gameObject.SetActive(false);
            ps.gameObject.SetActive(true);
        }
    }

    public Sequence Preview()
    {
        Sequence seq = DOTween.Sequence();
        Sequence boostersSeq = DOTween.Sequence();
        for (int i = 0; i < boosters.childCount; i++)
        {
            Transform booster = boosters.GetChild(i);
            // Every booster starts at time 0 of boostersSeq with random lengths: 0.3 to 0.6s to
            // move and 1 to 2s to rotate. The integer Random.Range(1, 3) gives an elastic
            // amplitude of 1 or 2.
            boostersSeq.Insert(0, booster.DOLocalMove(boosterTargetPositions[i], 0.3f + Random.Range(0f, 0.3f)).SetEase(Ease.OutExpo));
            boostersSeq.Insert(0,
                booster.DOLocalRotate(boosterTargetRotations[i], 1f + Random.Range(0f, 1f))
                    .SetEase(Ease.OutElastic, Random.Range(1, 3), Random.Range(0.5f, 0.7f)));
        }

        Sequence jumpSeq = DOTween.Sequence();
        // Grows from InitPreview's zero scale to 0.9 by 1.1 over 0.4s, then overshoots back to 1
        // with OutBack strength 5.
        jumpSeq.Append(scaleContainer.DOScaleX(previewJumpXScale, previewJumpDuration).SetEase(Ease.OutCubic));
        jumpSeq.Join(scaleContainer.DOScaleY(previewJumpYScale, previewJumpDuration).SetEase(Ease.OutCubic));
        jumpSeq.Append(scaleContainer.DOScaleX(1, previewJumpPostJumpDuration)
            .SetEase(Ease.OutBack, previewJumpPostScaleOvershoot));
        jumpSeq.Join(scaleContainer.DOScaleY(1, previewJumpPostJumpDuration)
            .SetEase(Ease.OutBack, previewJumpPostScaleOvershoot));
        seq.Append(jumpSeq);
        // Joined to the jump, so the 3-unit drop finishes at 0.4s, just as the stretch ends.
        seq.Join(translateContainer.DOLocalMoveY(0, previewMoveYDuration).SetEase(Ease.InCubic));
        // The preview shadow grows and fades in from 0.1s to 0.4s, matching the landing.
        seq.Insert(previewShadowInsertTime,
            previewShadow.transform.DOScale(previewShadowScale, previewShadowScaleDuration)
                .SetEase(Ease.InCubic));
        seq.Insert(previewShadowInsertTime,
            previewShadow.GetComponent<SpriteRenderer>().DOColor(Color.white, previewShadowScaleDuration)
                .SetEase(Ease.InCubic));
        seq.InsertCallback(previewIdlePSInsertTime, () =>
        {
            body.Find("PreviewIdlePS").GetComponent<ParticleSystem>().Play(true);
        });
        // The impact effect fires at 0.4s, the moment the drop lands. The idle effect and the
        // booster spread follow at 0.5s.
        seq.InsertCallback(previewImpactPSInsertTime, () =>
        {
            body.Find("PreviewImpactPS").GetComponent<ParticleSystem>().Play();
        });
        seq.Insert(previewBoostersInsertTime, boostersSeq);
        return seq;
    }

    private void Update()
    {
        // If several flags are set in the same frame, each matching sequence is built. seq keeps
        // only the last one, so only that one gets the lid-reset callback.
        Sequence seq = null;

        if (enter)
        {
            enter = false;
            InitOpen(chestTier);
            seq = Enter();
        }

        if (open)
        {
            open = false;
            // Open gets an extra 2s hold before the reset callback below puts the lid back.
            InitOpen(chestTier);
            seq = Open();
            seq.AppendInterval(2);
        }

        if (shakeMild)
        {
            shakeMild = false;
            InitOpen(chestTier);
            seq = ShakeMild();
        }

        if (shakeStrong)
        {
            shakeStrong = false;
            InitOpen(chestTier);
            seq = ShakeStrong();
        }

        // SmallBounce, SmallShake and Fire don't call InitOpen, so they play from whatever pose
        // the chest is in.
        if (smallBounce)
        {
            smallBounce = false;
            seq = SmallBounce();
        }

        if (smallJump)
        {
            smallJump = false;
            InitOpen(chestTier);
            seq = SmallJump();
        }

        if (bigJump)
        {
            bigJump = false;
            InitOpen(chestTier);
            seq = BigJump();
        }

        if (smallShake)
        {
            smallShake = false;
            seq = SmallShake();
        }

        if (fire)
        {
            fire = false;
            seq = Fire();
        }

        if (preview)
        {
            preview = false;
            InitPreview();
            seq = Preview();
        }

        if (seq != null)
        {
            // Puts the lid back under Body at its origin after any triggered animation, undoing
            // Open's reparenting.
            seq.AppendCallback(() =>
            {
                top.parent = body;
                top.localPosition = Vector3.zero;
            });
        }

        // Chest "Alive"
        if (random && randomSequence == null)
        {
            // Each idle iteration waits 0.2s. It then picks from the weighted pool 40% of the
            // time, followed by a 0.1s pause; otherwise it picks SmallBounce or SmallJump at even
            // odds. Overall, ShakeMild is chosen 20% of the time, BigJump about 13%, ShakeStrong
            // about 7%, and SmallBounce and SmallJump 30% each.
            randomSequence = DOTween.Sequence();
            randomSequence.AppendInterval(0.2f);
            if (Random.value < 0.4f)
            {
                randomSequence.Append(chestAnimations[Random.Range(0, chestAnimations.Count)].Invoke());
                randomSequence.AppendInterval(0.1f);
            }
            else
            {
                randomSequence.Append((Random.value < 0.5f) ? SmallBounce() : SmallJump());
            }
            // Clearing the field when the iteration ends lets the next Update start another
            // iteration, or let the quit callback run.
            randomSequence.AppendCallback(() =>
            {
                randomSequence = null;
            });
        }
        // Waits for the current idle iteration to finish before signaling. The field is cleared
        // before the call, so the callback can assign a new one without losing it, and it never
        // fires twice.
        if (!random && randomSequence == null && quitRandomCallBack != null)
        {
            var temp = quitRandomCallBack;
            quitRandomCallBack = null;
            temp();
        }
    }

    private void InitChestAnimationsList()
    {
        // Builds the pool only once. Of its six entries, three are ShakeMild, one is ShakeStrong
        // and two are BigJump.
        if (chestAnimations == null)
        {
            chestAnimations = new List<ChestAnimationSequence> {ShakeMild, ShakeMild, ShakeMild, ShakeStrong, BigJump, BigJump};
        }
    }
}
