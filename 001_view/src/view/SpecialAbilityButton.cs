/*
 * Drives the special ability button beside a player, switching between three looks: hidden, shown
 * and usable with a pulsing shine and particles, and shown but greyed when the ability cannot be
 * used. Awake caches the child parts and hides the button, and SetAbility sets the side and the
 * ability. ToggleAvailability then picks one of the three animation builders and keeps the tween
 * it returns so the next change can kill it. Clicks call the clicked callback only when the
 * ability can be used; otherwise a floating red message is shown.
 */
using DG.Tweening;
using Match3Engine.Data;
using services;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace view
{
    public class SpecialAbilityButton : MonoBehaviour
    {
        const float TIME_FADE = 0.75f;
        const float TIME_FADE_BACKGROUND = 0.5f;
        const string PULSE_ABILITY_TWEEN = "PulseAbilityTween";

        public System.Action clicked;

        public Button button;
        public Image buttonImage;

        private Color textColor;

        private Sequence scaleUpSequence;

        private ui.abilities.AbilityImage abilityImage;

        Vector3 originalScale;

        bool isActive;
        bool soundPlayed = false;
        Tween currentTransformingSequence;

        bool isLeft;

        bool canUseAbility;

        ParticleSystem canUseParticleSystem;

        SpecialAbilityType abilityType; 

        void Awake()
        {
            button = transform.Find("Button").GetComponent<Button>();
            button.onClick.AddListener(() => { ActivatedAbility(); });

            abilityImage = transform.Find("ImageAbility").GetComponent<ui.abilities.AbilityImage>();

            canUseParticleSystem = button.GetComponentInChildren<ParticleSystem>();
            
            buttonImage = button.GetComponent<Image>();

            button.gameObject.SetActive (false);

            originalScale = transform.localScale;
        }

        /// <summary>
        /// A usable click stops the pulse and calls clicked, which has no null check and so must be
        /// assigned; an unusable click only shows the floating message.
        /// </summary>
        public void ActivatedAbility() {
            if (canUseAbility) {
                TogglePulse (false);
                clicked();
            } else {
                view.effects.OldExtraMoveEffect effect = PrefabManager.GetPrefab<view.effects.OldExtraMoveEffect>(PrefabTypes.Effects.OldExtraMoveEffect);
                effect.transform.SetParent(GameBuilder.Effects);
                effect.transform.localScale = Vector3.one;
                // Purple-bomb abilities get the no-purples text, every other ability type the
                // no-specials one.
                string text = abilityType == SpecialAbilityType.BLAST_PURPLE_FORCE_BOMB ? "No Purples\nto blow up" : "No Specials\nto detonate";
                effect.Animate(transform.position + new Vector3(0.2f, -1.7f, 0), SlotColor.Red, 1f, text);
            }
        }

        public void SetAbility(bool isLeft, SpecialAbilityType abilityType)
        {
            this.isLeft = isLeft;
            // Only the left-side button accepts clicks; ToggleAvailability also ignores right-side
            // buttons entirely.
            button.interactable = isLeft; 
            this.abilityType = abilityType;
            abilityImage.SetAbility(abilityType); 
        }

        public void HideAbilityImage() {
            abilityImage.color = new Color(1, 1, 1, 0);
        }

        public void RevealAbilityImage() {
            abilityImage.DOFade(1f, 0.3f);

            ParticleSystem particles = view.effects.OnScreenEffects.SmallExplosionParticles();
            particles.transform.position = abilityImage.transform.position;
            particles.transform.localScale = Vector3.one * 4f;
            particles.Play();
        }

        public void ToggleAvailability(bool isButtonActivateState, bool p_canUseAbilty)
        {
            
            // Skips right-side buttons and calls that repeat both the current active and usable
            // flags, so repeated updates do not restart animations or replay effects.
            if (isLeft == false || (isButtonActivateState == isActive && canUseAbility == p_canUseAbilty)) 
                return;

            isActive = isButtonActivateState;
            canUseAbility = p_canUseAbilty;

            if (isLeft)
                Debug.LogFormat("SpecialAbilityButton: ToggleAvailability isButtonActivateState = {0}", isButtonActivateState);
                 
            Tween newTransformingTween;

            if (isButtonActivateState == false)
            {
                newTransformingTween = AnimateDeactive();
            }
            else
            {
                if (canUseAbility)
                {
                    newTransformingTween = AnimateCanUse();
                }
                else
                {
                    newTransformingTween = AnimateActiveButCantUse();
                }
            }

            // The previous tween is killed without completing, so an unfinished deactivate fade
            // never runs its OnComplete and cannot hide a button the new state has just shown.
            if (currentTransformingSequence != null)
                currentTransformingSequence.Kill();

            currentTransformingSequence = newTransformingTween;
        }

        public void SelectGem()
        {
        }

        public void ToggleInteractivity(bool val)
        {
            button.enabled = val;
        }

        public void UseAbility() {
            button.interactable = false;
        }

        public void ReleaseChargeSound() {
            soundPlayed = false;
        }

        /// <summary>
        /// isOFF is passed straight to TogglePulse, so true starts the pulse and false stops it;
        /// nothing happens while the button is inactive.
        /// </summary>
        public void ToggleFocus(bool isOFF)
        {
            if (isLeft)
                Debug.LogFormat("SpecialAbilityButton: ToggleFocus {0} ", isOFF);

            if (isActive)
                TogglePulse(isOFF);
        }

        Tween AnimateCanUse()
        {
            Debug.LogFormat("AnimateCanUse");
            button.gameObject.SetActive(true);

            button.interactable = true;
            canUseParticleSystem.gameObject.SetActive(true);

            abilityImage.color = Color.white;
            buttonImage.color = Color.white;

            float fadeTime = 0.5f;

            TogglePulse(true);
            Sequence sequence = DOTween.Sequence();

            // The ready sound plays once per charge, because soundPlayed stays set until
            // ReleaseChargeSound clears it.
            sequence.OnStart(delegate { 
                if (!soundPlayed) {
                    SoundsManager.PlaySound(SFX.SFX_SPECIAL_ABILITY_READY, volume: 0.9f);
                    soundPlayed = true;
                }
            });
            sequence.Append(button.GetComponent<CanvasGroup>().DOFade(1f, fadeTime));

            return sequence;
        }

        Tween AnimateActiveButCantUse()
        {
            Debug.LogFormat("AnimateActiveButCantUse");
            button.gameObject.SetActive(true);

            button.interactable = true;
            canUseParticleSystem.gameObject.SetActive(false);

            // Tints both images to 200 of 255 per channel; AnimateCanUse and the end of
            // AnimateDeactive set them back to white.
            abilityImage.color = new Color(200f / 255f, 200f / 255f, 200f / 255f);
            buttonImage.color = new Color(200f / 255f, 200f / 255f, 200f / 255f);

            float fadeTime = 0.5f;

            TogglePulse(false);
            Sequence sequence = DOTween.Sequence();
            sequence.Append(button.GetComponent<CanvasGroup>().DOFade(1f, fadeTime));

            return sequence;
        }

        Tween AnimateDeactive()
        {
            TogglePulse(false);

            Debug.LogFormat("AnimateDeactive");

            button.interactable = false;

            canUseParticleSystem.gameObject.SetActive(false);

            float fadeTime = 0.5f;

            TogglePulse(false);

            Sequence sequence = DOTween.Sequence();
            sequence.Append(button.GetComponent<CanvasGroup>().DOFade(0f, fadeTime));
            // The button is switched off and the tints reset only after the fade to zero ends, so
            // the fade stays visible.
            sequence.OnComplete(delegate {
                button.gameObject.SetActive(false);
                abilityImage.color = Color.white;
                buttonImage.color = Color.white; 
            });

            return sequence;
        }

        /// <summary>
        /// Every pulse tween shares one id, so this kill stops any earlier pulse or settle before a
        /// new one starts.
        /// </summary>
        void TogglePulse(bool active) { 
            DOTween.Kill(PULSE_ABILITY_TWEEN);

            _2dxFX_Shiny_Reflect effect = button.GetComponent<_2dxFX_Shiny_Reflect>();
            effect.UseShinyCurve = active;

            // Keeps a mirrored button mirrored: with localScale.x of -1 the pulse targets (-1.17,
            // 1.17, 1.17) and the rest scale is (-1, 1, 1).
            int xDir = transform.localScale.x < 0 ? -1 : 1 ;

            if (active) { 
                // Loops forever, yoyoing between the current scale and 1.17 over 0.6 seconds each
                // way until the next TogglePulse kills it.
                transform.DOScale(new Vector3(1.17f * xDir, 1.17f, 1.17f), 0.6f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetId(PULSE_ABILITY_TWEEN);
            } else { 
                transform.DOScale(new Vector3(xDir, 1, 1), 0.6f).SetEase(Ease.InOutSine).SetId(PULSE_ABILITY_TWEEN);
            }
        }
    }
}
