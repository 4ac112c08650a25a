/*
 * Plays an ability banner with an owl. It tints the beams for the player's side and plays a sound.
 * Just before the banner finishes entering, it lifts the owl and its shadow out of the text so
 * they stay in place, and the owl bobs until Finish shrinks both and destroys the object. The owl
 * hand-off callback must fire before Finish is called, because Finish looks up the owl and shadow
 * at their new place.
 */
using DG.Tweening;
using services;
using UnityEngine;
using utils;
using view.effects;

namespace view.abilities
{
    public class AutoMatcherEffect : AbilityGenericEffect
    {
        public override Sequence GetEffect(bool isLeft, out float time)
        {
            ShinyLabelEffect effectsParent = GetComponent<ShinyLabelEffect>();
            effectsParent.transform.Find("BeamsThick/Sprite").GetComponent<_2dxFX_Color>()._Color = GameColors.GetAbilityColor(isLeft);
            effectsParent.transform.SetParent(transform);

            SpriteRenderer owl = effectsParent.transform.Find("Text/Owl/image").GetComponent<SpriteRenderer>();
            SpriteRenderer shadow = effectsParent.transform.Find("Text/Shadow/image").GetComponent<SpriteRenderer>();

            SoundsManager.PlaySound(SFX.SFX_MASTERMIND_APPEAR, 0f, 0.9f);
            Sequence shinySequence = effectsParent.Init(null, 0.7f);
			// Starts the hand-off 0.2 seconds before the banner's entry ends; with an
			// EnterDuration of 1, the owl moves at 0.8.
			float enterDuration = effectsParent.EnterDuration - 0.2f;
			shinySequence.InsertCallback(enterDuration, () =>
			{
				owl.transform.parent.SetParent(transform);
				// A loop count of -1 with Yoyo bobs the owl up and down with no end.
				owl.transform.DOLocalMoveY(0.3f, 1f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
                shadow.transform.parent.SetParent(transform);
			});
            time = shinySequence.Duration();

			return shinySequence;
        }

        public void Finish()
        {
            ShinyLabelEffect effectsParent = GetComponent<ShinyLabelEffect>();
			// These paths sit directly under this object because GetEffect's callback moved Owl
			// and Shadow here; before that, Find returns null.
			SpriteRenderer owl = effectsParent.transform.Find("Owl/image").GetComponent<SpriteRenderer>();
			SpriteRenderer shadow = effectsParent.transform.Find("Shadow/image").GetComponent<SpriteRenderer>();

			owl.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack);
			owl.GetComponentInChildren<ParticleSystem>().Stop();
            shadow.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack);
            // The one-second delay lets the 0.5-second shrink play out before the object goes.
            Destroy(gameObject, 1f);
        }

        public override Tween Hide()
        {
            // Returns an empty sequence, so nothing is hidden here and the owl stays until Finish.
            HideCalled = true;
            return DOTween.Sequence();
        }
    }
}
