/*
 * Drives a circular countdown clock: a radially filled image and a rotating stick, whose color
 * goes from green to orange to red as the fill drops. StartTimer fades the widget in, enlarges it
 * and sweeps the fill from 0 to 1. Callers then feed SetTimer the remaining fraction, and
 * StopTimer shrinks, drains and fades it out. The start and stop sequences and the looping pulse
 * share one tween id, so StopFlickering kills all of them together.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace view.player
{
    public class PlayerTimer : MonoBehaviour
    {
        /// <summary>
        /// Base length in seconds of the scale and fill sweeps; color fades take twice this, 1 s.
        /// </summary>
        const float DURATION = 0.5f;
        public static Color dangerColor = utils.Helpers.FromHexRGBA(0xff2121ff);
        public static Color warningColor = utils.Helpers.FromHexRGBA(0xfc8e00ff);
        public static Color normalColor = utils.Helpers.FromHexRGBA(0x00ff00ff);
        string ANIMATION_ID = "ANIMATION_PLAYER_TIMER";
        Transform clock;
        Image imageTimer;
        Image imageStick;
        bool isFlickering;

        /// <summary>
        /// Last color SetTimer aimed for, so a color tween starts only when the fill crosses into
        /// another band.
        /// </summary>
        Color currentColor = normalColor;

        CanvasGroup canvasGroup;

        void Awake()
        {
            clock = transform.Find("Clock").transform;
            imageTimer = transform.Find("Clock/TimerImage").GetComponent<Image>();
            imageStick = transform.Find("Clock/TimerImage/Stick").GetComponent<Image>();
            canvasGroup = GetComponent<CanvasGroup>();
            imageTimer.color = normalColor;
            ResetTimer();
        }

        public void ResetTimer()
        {
            SetTimer(0, false);
            StopFlickering();
        }

        public void SetColor(Color newColor)
        {
            imageTimer.color = newColor;
        }

        public void SetTimer(float fill, bool isChangeColor = true)
        {
            imageTimer.fillAmount = fill;
            // Fill 0.25 gives a z rotation of -90 degrees, and a full fill gives -360.
            imageStick.transform.rotation = Quaternion.Euler(0, 0, (-fill) * 360);
            if (!isChangeColor)
            {
                return;
            }
            Color newColor = normalColor;
            // Under 0.25 is red, 0.25 up to 0.5 is orange, and the rest is green; for example, 0.3
            // gives orange.
            if (fill < 0.25f)
            {
                newColor = dangerColor;
            }
            else if (fill < 0.5f)
            {
                newColor = warningColor;
            }
            if (newColor == currentColor)
            {
                return;
            }
            currentColor = newColor;
            imageTimer.DOColor(newColor, DURATION * 2);
            // The pulse starts on entering red, and StartFlickering ignores the call while a pulse
            // is already running.
            if (newColor == dangerColor)
            {
                StartFlickering();
            }
        }

        public Tween StartTimer()
        {
            currentColor = normalColor;
            imageTimer.color = normalColor;
            StopFlickering();
            Sequence s = DOTween.Sequence().SetId(ANIMATION_ID);
            s.Append(canvasGroup.DOFade(1, 0.25f));
            // The fade lasts 0.25 s, so the scale and fill sweeps both start at that mark.
            float fadeDuragtion = s.Duration();
            s.Insert(fadeDuragtion, transform.DOScale(Vector3.one * 1.4f, DURATION).SetEase(Ease.OutBack));
            // Passing false keeps the intro sweep from changing colors or starting the pulse.
            s.Insert(fadeDuragtion, DOTween.To((value) => SetTimer(value, false), 0, 1, DURATION));
            return s;
        }

        public Tween StopTimer()
        {
            StopFlickering();
            Sequence s = DOTween.Sequence().SetId(ANIMATION_ID);
            s.Insert(0, transform.DOScale(Vector3.one, DURATION).SetEase(Ease.InSine));
            // Drains from the current fill rather than from 1, so it also works in the middle of a
            // countdown.
            s.Insert(0, DOTween.To((value) => SetTimer(value, false), imageTimer.fillAmount, 0, DURATION ));
            s.Append(canvasGroup.DOFade(0, 0.25f));
            return s;
        }

        public void StartFlickering()
        {
            if (isFlickering)
            {
                return;
            }
            transform.DOScale(Vector3.one * 1.2f, 0.3f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetId(ANIMATION_ID);
            isFlickering = true;
        }

        /// <summary>
        /// Killing by id also cancels any start or stop sequence still running, not just the pulse.
        /// </summary>
        void StopFlickering()
        {
            isFlickering = false;
            DOTween.Kill(ANIMATION_ID);
        }
    }
}
