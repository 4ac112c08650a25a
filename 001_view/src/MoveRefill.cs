/*
 * Plays a move-refill effect made of child particle systems and DOTween scale, move and sound
 * sequences. Init picks the burst and core visibility for a variant and loads a prefab of named
 * timings; Show, MoveToPosition and ShowInPlace build sequences from those choices. ShowInPlace is
 * the final stage, playing the burst and sounds and raising MoveRefilled. Awake must run before
 * Init, and Init before any sequence is built, because they use burst, variant and sequenceParams.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using services;

public class MoveRefill : MonoBehaviour
{
    private ParticleSystem core;
    private ParticleSystem trail;
    private ParticleSystem burst;
    private ParticleSystem burstLong;
    private ParticleSystem burstMedium;
    private ParticleSystem burstShort;
    /// <summary>
    /// Set by Init and read when sequences are built, so a later Init changes only sequences built
    /// afterwards.
    /// </summary>
    private Variant variant;
    /// <summary>
    /// Holds the named timings read by ShowInPlace; it stays null until Init runs.
    /// </summary>
    private AnimationSequenceParams sequenceParams;

    /// <summary>
    /// Fired from ShowInPlace and then cleared, so each set of subscribers hears it at most once.
    /// </summary>
    public event System.Action MoveRefilled;

    /// <summary>
    /// Inspector toggles consumed by Update for testing; testVariant is the variant that Init
    /// receives.
    /// </summary>
    public bool init;
    public bool show;
    public Variant testVariant;

    /// <summary>
    /// Order matters: ShowInPlace tests variant &lt; RoundStartLong, so the three ExtraMove values
    /// must stay before the RoundStart ones.
    /// </summary>
    public enum Variant
    {
        ExtraMoveLong,
        ExtraMoveShort,
        ExtraMoveOnboarding,
        RoundStartLong,
        RoundStartShort,
    }
    
    /// <summary>
    /// Long, Short and Onboarding share one timing prefab per family; their differences come from
    /// the switches in Init and Show.
    /// </summary>
    private Dictionary<Variant, string> variantToResourceName = new Dictionary<Variant, string>()
    {
        { Variant.ExtraMoveLong, "MoveRefill_extra_move" },
        { Variant.ExtraMoveShort, "MoveRefill_extra_move" },
        { Variant.ExtraMoveOnboarding, "MoveRefill_extra_move" },
        { Variant.RoundStartLong, "MoveRefill_round_start" },
        { Variant.RoundStartShort, "MoveRefill_round_start" },
    };

    private void Awake()
    {
        // Children are looked up by exact name, so a renamed child makes GetComponent throw on a
        // null Transform; burst is left unset until Init.
        core = transform.Find("Core").GetComponent<ParticleSystem>();
        trail = transform.Find("Trail").GetComponent<ParticleSystem>();
        burstLong = transform.Find("BurstLong").GetComponent<ParticleSystem>();
        burstMedium = transform.Find("BurstMedium").GetComponent<ParticleSystem>();
        burstShort = transform.Find("BurstShort").GetComponent<ParticleSystem>();
    }

    public void Init(Variant variant)
    {
        this.variant = variant;
        // For example, ExtraMoveShort hides core and bursts with burstMedium, while RoundStartLong
        // shows core but bursts with burstShort.
        switch (variant)
        {
            case Variant.ExtraMoveOnboarding:
                core.gameObject.SetActive(true);
                burst = burstLong;
                break;
            case Variant.ExtraMoveLong:
                core.gameObject.SetActive(false);
                burst = burstLong;
                break;
            case Variant.ExtraMoveShort:
                core.gameObject.SetActive(false);
                burst = burstMedium;
                break;
            case Variant.RoundStartLong:
                core.gameObject.SetActive(true);
                burst = burstShort;
                break;
            case Variant.RoundStartShort:
                core.gameObject.SetActive(false);
                burst = burstShort;
                break;
        }

        // Each call instantiates another timing object from Resources and parents it under this
        // effect.
        sequenceParams = (Instantiate(Resources.Load("Prefabs/SequenceParams/" + variantToResourceName[variant])) as GameObject).GetComponent<AnimationSequenceParams>();
        sequenceParams.transform.SetParent(this.transform);
    }

    public Sequence Show()
    {
        Sequence sequence = DOTween.Sequence();

        // Onboarding and RoundStartLong only light the core and scale up here, leaving burst and
        // MoveRefilled to the ShowInPlace step at the end of MoveToPosition; the other variants
        // play ShowInPlace at once.
        switch (variant)
        {
            case Variant.ExtraMoveOnboarding:
                sequence.InsertCallback(0, delegate () { core.Play(); });
                sequence.Insert(0, transform.DOScale(2.0f, 0.5f).SetEase(Ease.OutExpo));
                break;
            case Variant.RoundStartLong:
                sequence.InsertCallback(0, delegate () { core.Play(); });
                sequence.Insert(0, transform.DOScale(1.0f, 0.5f));
                break;
            case Variant.ExtraMoveLong:
            case Variant.ExtraMoveShort:
            case Variant.RoundStartShort:
                sequence.Insert(0, ShowInPlace());
                break;
        }

        return sequence;
    }

    /// <summary>
    /// With duration 1, the move and the shrink to 0.7 run from 0 to 1, the fly sound plays at 0.5,
    /// and ShowInPlace starts at 1 with its own offsets added.
    /// </summary>
    public Sequence MoveToPosition(Vector3 position, float duration)
    {
        Sequence sequence = DOTween.Sequence();

        float start = 0;
        // InBack with overshoot 2 pulls the effect backwards before it flies to the target.
        sequence.Insert(start, transform.DOMove(position, duration).SetEase(Ease.InBack, 2));
        sequence.InsertCallback(start, delegate ()
        {
            trail.Play();
        });
        sequence.InsertCallback(start + 0.5f, delegate ()
        {
            SoundsManager.PlaySound(SFX.UI_EXTRA_MOVE_FIRST_TIME_FLY_TO_TARGET, 0, 0.9f);
        });
        sequence.Insert(start, transform.DOScale(0.7f, duration).SetEase(variant == Variant.ExtraMoveOnboarding ? Ease.OutCubic : Ease.InSine));
        start += duration;
        sequence.Insert(start, ShowInPlace());

        return sequence;
    }

    /// <summary>
    /// Each named entry is optional, and a missing one skips its step; start times are relative to
    /// this sequence, so it can be nested at any offset.
    /// </summary>
    private Sequence ShowInPlace()
    {
        Sequence sequence = DOTween.Sequence();

        TweenParams tweenParams = sequenceParams["scale 1"];
        if (tweenParams != null)
            sequence.Insert(tweenParams.start, transform.DOScale(tweenParams.floatValue, tweenParams.duration).SetEase(tweenParams.ease, tweenParams.easeParams.x, tweenParams.easeParams.y));

        tweenParams = sequenceParams["scale 2"];
        if (tweenParams != null)
            sequence.Insert(tweenParams.start, transform.DOScale(tweenParams.floatValue, tweenParams.duration).SetEase(tweenParams.ease, tweenParams.easeParams.x, tweenParams.easeParams.y));

        tweenParams = sequenceParams["burst start"];
        // For the burst and the refill, floatValue is used as the callback time rather than as a
        // scale.
        if (tweenParams != null)
            sequence.InsertCallback(tweenParams.floatValue, delegate () { burst.Play(); });
        // This is true for all three ExtraMove variants, and Onboarding also gets the impact sound
        // below at the same moment.
        if (tweenParams != null && variant < Variant.RoundStartLong)
            sequence.InsertCallback(tweenParams.floatValue, delegate () { SoundsManager.PlaySound(SFX.UI_MOVE_CIRCLE_LIGHT_UP, 0, 0.9f); });
        if (tweenParams != null && variant == Variant.ExtraMoveOnboarding)
            sequence.InsertCallback(tweenParams.floatValue, delegate () { SoundsManager.PlaySound(SFX.UI_EXTRA_MOVE_FIRST_TIME_IMPACT, 0, 0.9f); });

        tweenParams = sequenceParams["fire refill"];
        if (tweenParams != null)
            sequence.InsertCallback(tweenParams.floatValue, delegate () { if (MoveRefilled != null) { MoveRefilled(); MoveRefilled = null; } });

        return sequence;
    }

    /// <summary>
    /// The sequence built by ShowInPlace here is not kept by this component.
    /// </summary>
    private void Update()
    {
        if (init)
        {
            init = false;
            Init(testVariant);
        }

        if (show)
        {
            show = false;
            ShowInPlace();
        }
    }
}
