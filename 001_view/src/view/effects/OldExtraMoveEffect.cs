/*
 * Shows a pooled UI popup of extra-move text over a glow. Animate fades in red or blue text with
 * an elastic scale, holds, fades out and returns the object to the PrefabManager pool;
 * AnimationBig does the same with gold text, larger and without a fade-in. Both share one sequence
 * field, so a new call kills the one running.
 */
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;
using DG.Tweening;

namespace view.effects
{
    public class OldExtraMoveEffect : MonoBehaviour
    {
        private Transform container;
        private Image backGlow;
        /// <summary>
        /// Keeps the prefab's glow alpha so that fades restore the designed value instead of 1.
        /// </summary>
        private float backGlowAlpha;
        private TMP_Text textRed;
        private TMP_Text textBlue;
        private TMP_Text textGold;
        private Sequence sequence;

        private void Awake()
        {
            container = transform.Find("Container");
            backGlow = container.Find("bg").GetComponent<Image>();
            backGlowAlpha = backGlow.color.a;
            textRed = container.Find("ExtraMoveRed").GetComponent<TMP_Text>();
            textBlue = container.Find("ExtraMoveBlue").GetComponent<TMP_Text>();
            textGold = container.Find("ExtraMoveGold").GetComponent<TMP_Text>();
        }

        public void Animate(Vector3 position, SlotColor slotColor, float standDuration = 0.3f, string text = "Extra\nMove!")
        {
            textRed.gameObject.SetActive(false);
            textBlue.gameObject.SetActive(false);
            textGold.gameObject.SetActive(false);
            container.localScale = Vector3.zero;
            // Position is scaled by 100 into UI units, so (2, 3) becomes anchored (200, 300).
            GetComponent<RectTransform>().anchoredPosition = position * 100f;
            if (sequence != null)
                sequence.Kill();

            // Green selects the blue text, and every other color selects red.
            TMP_Text currentText = slotColor == SlotColor.Green ? textBlue : textRed;
            currentText.text = text;
            currentText.gameObject.SetActive(true);
            currentText.color = new Color(currentText.color.r, currentText.color.g, currentText.color.b, 0);
            backGlow.color = new Color(backGlow.color.r, backGlow.color.g, backGlow.color.b, 0);

            gameObject.SetActive(true);

            sequence = DOTween.Sequence();
            sequence.Insert(0, currentText.DOFade(1, 0.25f));
            sequence.Insert(0, backGlow.DOFade(backGlowAlpha, 0.25f));
            sequence.Insert(0, container.DOScale(1, 1.3f).SetEase(Ease.OutElastic, 0.7f, 0.3f));
            sequence.Insert(0, currentText.transform.DOPunchRotation(new Vector3(0,0,5), 0.6f, 10, 1));
            // The interval starts after the longest inserted tween (the 1.3 s scale), so with the
            // defaults the effect lasts 1.3 + 0.3 + 0.25 + 0.25 + 1 = 3.1 s.
            sequence.AppendInterval(standDuration);
            sequence.Append(currentText.DOFade(0, 0.25f));
            sequence.Append(backGlow.DOFade(0, 0.25f));
            sequence.AppendInterval(1f);
            sequence.OnComplete(delegate ()
            {
                // The field is cleared before release, so OnDestroy will not kill a finished
                // sequence.
                sequence = null;
                PrefabManager.ReleasePrefab(PrefabTypes.Effects.OldExtraMoveEffect, this.gameObject);
            });
        }

        private void OnDestroy()
        {
            if (sequence != null)
            {
                sequence.Kill();
            }
        }

        public void AnimationBig(Vector3 position, SlotColor slotColor)
        {
            textRed.gameObject.SetActive(false);
            textBlue.gameObject.SetActive(false);
            textGold.gameObject.SetActive(true);
            container.localScale = Vector3.zero;
            // Text and glow start fully visible here because this variant has no fade-in.
            textGold.color = new Color(textGold.color.r, textGold.color.g, textGold.color.b, 1);
            backGlow.color = new Color(backGlow.color.r, backGlow.color.g, backGlow.color.b, backGlowAlpha);
            GetComponent<RectTransform>().anchoredPosition = position * 100f;
            if (sequence != null)
                sequence.Kill();
            gameObject.SetActive(true);

            sequence = DOTween.Sequence();
            sequence.Insert(0, container.DOScale(2.7f, 1f).SetEase(Ease.OutElastic, 0.7f, 0.3f));
            sequence.Insert(0, textGold.transform.DOPunchRotation(new Vector3(0, 0, 5), 0.6f, 10, 1));
            // The hold begins after the 1 s scale, giving 1 + 1.5 + 0.25 + 0.25 + 1 = 4 s before
            // release.
            sequence.AppendInterval(1.5f);
            sequence.Append(textGold.DOFade(0, 0.25f));
            sequence.Append(backGlow.DOFade(0, 0.25f));
            sequence.AppendInterval(1f);
            sequence.OnComplete(delegate ()
            {
                sequence = null;
                PrefabManager.ReleasePrefab(PrefabTypes.Effects.OldExtraMoveEffect, this.gameObject);
            });
        }
    }
}
