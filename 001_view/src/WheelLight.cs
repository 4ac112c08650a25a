/*
 * Shows one wheel light as three stacked child layers, Off, On and Full, with Off always kept
 * visible as the base. SetOn and SetFull switch layers and fade the Full images. At most one fade
 * runs, because each fade sequence targets the transform and DOKill clears it first. The stored
 * state decides whether a fade is needed: Full fades in only when entering and fades out only when
 * leaving.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WheelLight : MonoBehaviour
{
    Transform off;
    Transform on;
    Transform full;

    List<Image> onImages;
    List<Image> fullImages;

    enum State { Off, On, Full }
    State state;

    void Awake()
    {
        off = transform.Find("Off");
        on = transform.Find("On");
        full = transform.Find("Full");

        // Passing true also finds images under layers that are currently inactive.
        onImages = new List<Image>(on.GetComponentsInChildren<Image>(true));
        fullImages = new List<Image>(full.GetComponentsInChildren<Image>(true));

        SetOff();
    }

    public void SetOff()
    {
        off.gameObject.SetActive(true);
        on.gameObject.SetActive(false);
        full.gameObject.SetActive(false);
        state = State.Off;
    }

    public void SetOn()
    {
        off.gameObject.SetActive(true);
        on.gameObject.SetActive(true);
        if (state == State.Full)
        {
            transform.DOKill();

            Sequence seq = DOTween.Sequence().SetTarget(transform);
            foreach (Image img in fullImages)
            {
                seq.Insert(0f, img.DOFade(0f, 0.3f).SetEase(Ease.OutCubic));
            }
            // The Full layer is hidden only after its fade ends, so the glow visibly dims.
            seq.AppendCallback(() => full.gameObject.SetActive(false));
        }
        else
        {
            full.gameObject.SetActive(false);
        }
        state = State.On;
    }

    public void SetFull(bool playSound)
    {
        off.gameObject.SetActive(true);
        on.gameObject.SetActive(true);
        full.gameObject.SetActive(true);

        if (state != State.Full)
        {
            transform.DOKill();

            Sequence seq = DOTween.Sequence().SetTarget(transform);
            foreach (Image img in fullImages)
            {
                // Alpha resets to 0 so the fade-in starts from dark, even after an interrupted
                // fade-out.
                img.color = new Color(img.color.r, img.color.g, img.color.b, 0f);
                seq.Insert(0f, img.DOFade(1f, 0.1f).SetEase(Ease.OutExpo));
            }
        }

        if (playSound) services.SoundsManager.PlaySound(services.SFX.SFX_SPIN_LIGHT_UP, 0f, 0.6f);

        state = State.Full;
    }
}
