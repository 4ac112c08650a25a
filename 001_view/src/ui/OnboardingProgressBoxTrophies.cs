using System;
using controls;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ui
{
    /// <summary>
    /// Trophy gauge of the academy: how far the player is from leaving the onboarding arena
    /// </summary>
    public class OnboardingProgressBoxTrophies : MonoBehaviour
    {
        private const float FILL_DURATION = 0.6f;

        public Action afterUpdatedOnboardingProgress;
        public Transform gauge;

        private Image fill;
        private TMP_Text text;
        private ParticleSystem postFillParticles;

        private void Awake()
        {
            gauge = transform.Find("Gauge");
            fill = gauge.Find("Fill").GetComponent<Image>();
            text = gauge.Find("Text").GetComponent<TMP_Text>();
            postFillParticles = gauge.Find("PostFillParticles").GetComponent<ParticleSystem>();
        }

        public void UpdateBar(int trophies, bool animate)
        {
            // the academy is left at the next arena's trophies
            int targetTrophies = Configurations.general.trophiesForArena[1].minTrophies;
            int shown = Mathf.Min(trophies, targetTrophies);
            text.text = string.Format("{0}/{1}", shown, targetTrophies);
            float amount = (float)shown / targetTrophies;
            if (!animate)
            {
                fill.fillAmount = amount;
                return;
            }
            DOTween.To(() => fill.fillAmount, value => fill.fillAmount = value, amount, FILL_DURATION)
                .OnComplete(() =>
                {
                    if (afterUpdatedOnboardingProgress != null)
                    {
                        afterUpdatedOnboardingProgress();
                    }
                });
        }

        public void PlayPostFillParticleEffect()
        {
            postFillParticles.Play();
        }
    }
}
