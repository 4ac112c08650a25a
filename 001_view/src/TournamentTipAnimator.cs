/*
 * Builds a DOTween intro sequence for a tournament bracket tip, picking the animation from the tip
 * stage. The first call caches the Top and Bottom children, the camera, and their resting
 * positions and scales. Those values are the targets on every later call, even after an earlier
 * run moved them. Final slides both halves in from 1200 units away, then punches the rotation and
 * shakes the camera. SemiFinals scales the halves up from zero at staggered times, and
 * QuarterFinals scales the whole object up. The other stages return an empty sequence.
 */
using DG.Tweening;
using UnityEngine;

public class TournamentTipAnimator : TipAnimator
{
    public TournamentTip tip;

    private Transform top;
    private Transform bottom;

    private Vector3 finalTopTargetPosition;
    private Vector3 finalBottomTargetPosition;
    private Vector3 finalCameraPosition;

    private Vector3 semiFinalsTopTargetScale;
    private Vector3 semiFinalsBottomTargetScale;

    private Vector3 quarterFinalsTargetScale;

    private Transform camera;

    // Final
    [Header("Final")]
    public float finalDuration;

    public Ease finalEase;

    public float finalRotatePunchStrength;

    public float finalRotatePunchDuration;

    public int finalRotatePunchVibrato;

    public float finalRotatePunchElasticity;

    public float finalCamShakeStrength;

    public int finalCamShakeVibrato;

    [Header("Semi-Finals")]
    public float semiFinalDuration1;

    public float semiFinalDuration2;

    public float semiFinalInterval;

    public float semiFinalRotatePunchStart;

    public Ease semiFinalEase;

    public float semiFinalRotatePunchStrength;

    public float semiFinalRotatePunchDuration;

    public int semiFinalRotatePunchVibrato;

    public float semiFinalRotatePunchElasticity;

    [Header("Quarter-Finals")]
    public float quarterFinalDuration;

    public Ease quarterFinalEase;

    /// <summary>
    /// Set on the first GetSequence call, so the cached resting values come from the layout before
    /// any animation runs.
    /// </summary>
    private bool initialized;

    public override Sequence GetSequence()
    {
        if (!initialized)
        {
            initialized = true;

            top = transform.Find("Top");
            bottom = transform.Find("Bottom");
            // Uses the first active Camera that FindObjectOfType returns.
            camera = FindObjectOfType<Camera>().transform;

            finalTopTargetPosition = top.localPosition;
            finalBottomTargetPosition = bottom.localPosition;
            finalCameraPosition = camera.localPosition;

            semiFinalsTopTargetScale = top.localScale;
            semiFinalsBottomTargetScale = bottom.localScale;

            quarterFinalsTargetScale = transform.localScale;
        }

        // SetTarget ties the sequence to this transform, so DOTween calls that kill or control
        // tweens by target also reach it.
        Sequence seq = DOTween.Sequence().SetTarget(transform);

        switch (tip)
        {
            case TournamentTip.Final:
                // Initial position for animation.
                top.localPosition = finalTopTargetPosition + 1200f * Vector3.up;
                bottom.localPosition = finalBottomTargetPosition - 1200f * Vector3.up;
                seq.Append(top.DOLocalMove(finalTopTargetPosition, finalDuration).SetEase(finalEase));
                seq.Join(bottom.DOLocalMove(finalBottomTargetPosition, finalDuration).SetEase(finalEase));
                seq.Append(transform.DOPunchRotation(new Vector3(0f, 0f, finalRotatePunchStrength), finalRotatePunchDuration, finalRotatePunchVibrato, finalRotatePunchElasticity));
                // The camera shake runs alongside the rotation punch but lasts finalDuration, not
                // the punch duration.
                seq.Join(camera.DOShakePosition(finalDuration, new Vector3(0, finalCamShakeStrength, 0), finalCamShakeVibrato));
                // Rotation is set to zero rather than to a cached angle, and the camera is
                // returned to its cached position after the shake.
                seq.AppendCallback(() => transform.localEulerAngles = Vector3.zero);
                seq.AppendCallback(() => camera.localPosition = finalCameraPosition);
                break;

            case TournamentTip.SemiFinals:
                top.localScale = Vector3.zero;
                bottom.localScale = Vector3.zero;
                seq.Insert(0f, top.DOScale(semiFinalsTopTargetScale, semiFinalDuration1).SetEase(semiFinalEase));
                // Insert uses absolute times, so the bottom half starts at semiFinalInterval
                // whatever the top half's duration.
                seq.Insert(semiFinalInterval, bottom.DOScale(semiFinalsBottomTargetScale, semiFinalDuration2).SetEase(semiFinalEase));
                seq.Insert(semiFinalRotatePunchStart, transform.DOPunchRotation(new Vector3(0f, 0f, semiFinalRotatePunchStrength), semiFinalRotatePunchDuration, semiFinalRotatePunchVibrato, semiFinalRotatePunchElasticity));
                // Appended after the longest of the inserted tweens, so rotation is reset only
                // when all of them have finished.
                seq.AppendCallback(() => transform.localEulerAngles = Vector3.zero);
                break;

            case TournamentTip.QuarterFinals:
                transform.localScale = Vector3.zero;
                seq.Append(transform.DOScale(quarterFinalsTargetScale, quarterFinalDuration).SetEase(quarterFinalEase));
                break;
        }

        return seq;
    }

    public enum TournamentTip
    {
        Final,
        SemiFinals,
        QuarterFinals,
        RoundOf16,
        RoundOf32
    }
}
