/*
 * Plays an ability banner whose firecracker flies out of the text onto the first target position
 * and explodes there. The firecracker sits still in the banner until 0.2 seconds before the entry
 * ends. It is then lifted out, spun up, shrunk and moved onto the target. At the end of the
 * timeline its particles stop, its sprites hide and an explosion prefab spawns at the target. The
 * whole object is destroyed three seconds later. The returned time is when the explosion starts.
 */
using DG.Tweening;
using services;
using UnityEngine;
using utils;
using view.effects;

namespace view.abilities
{
    public class B52BomberEffect : AbilityDestructiveEffect
    {
        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            ShinyLabelEffect effectsParent = GetComponent<ShinyLabelEffect>();
            effectsParent.transform.Find("BeamsThick/Sprite").GetComponent<_2dxFX_Color>()._Color = GameColors.GetAbilityColor(isLeft);
            effectsParent.transform.SetParent(transform);

            Transform firecracker = effectsParent.transform.Find("Text/Firecracker");
            firecracker.GetComponent<Spinner>().speed = 0f;

            Sequence shinySequence = effectsParent.Init(null, 0.7f);
			float enterDuration = effectsParent.EnterDuration - 0.2f;
            // Only the first position is used, so an empty array throws here.
            Vector3 targetPosition = targetPositions[0];

			shinySequence.InsertCallback(0f, () =>
			{
                SoundsManager.PlaySound(SFX.SFX_BOOSTER_FIRECRACKER, 0f, 0.9f);
			});
			shinySequence.InsertCallback(enterDuration, () =>
			{
				firecracker.SetParent(transform);
				// Ramps the spin from 0 to 30 over one second, running outside the sequence.
				DOTween.To(x => firecracker.GetComponent<Spinner>().speed = x, 0f, 30f, 1f).SetEase(Ease.InCirc);
			});
			// Y takes 1.1 seconds with an InBack overshoot of 2, so the firecracker lifts before
			// diving. X arrives sooner, at 0.7 seconds, which curves the path.
			shinySequence.Insert(enterDuration, firecracker.DOMoveY(targetPosition.y, 1.1f).SetEase(Ease.InBack, 2f));
			shinySequence.Insert(enterDuration, firecracker.DOMoveX(targetPosition.x, 0.7f).SetEase(Ease.InSine));
			shinySequence.Insert(enterDuration, firecracker.DOScale(0.3f, 1.1f).SetEase(Ease.InSine));

			// Now marks the end of the flight: with an EnterDuration of 1, the tweens start at 0.8
			// and the longest ends at 1.9, unless the banner runs longer.
			enterDuration = shinySequence.Duration();

			shinySequence.AppendCallback(()=>
            {
                foreach (ParticleSystem ps in firecracker.GetComponentsInChildren<ParticleSystem>())
                {
                    ps.Stop();
                }

                foreach (SpriteRenderer sr in firecracker.GetComponentsInChildren<SpriteRenderer>())
                {
                    sr.enabled = false;
                }
                
                // The explosion is parented to this object, so it is removed with it after three
                // seconds.
                Destroy(gameObject, 3f);
            });

            time = enterDuration;
            // AppendCallback adds no length, so this fires at the same moment as the clean-up.
            shinySequence.InsertCallback(time, () =>
            {
                Transform explosion = PrefabManager.InstantiatePrefab<Transform>(PrefabTypes.Effects.HammerExplosion);
                explosion.transform.SetParent(transform);
                explosion.transform.position = targetPosition;
            });

            return shinySequence;
		}
    }
}
