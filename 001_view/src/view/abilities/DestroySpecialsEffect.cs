/*
 * Builds the DOTween sequence for the destroy-specials ability: the shiny label brings in a
 * detonator, which is detached, has its handle pushed down, then shakes, bursts into particles and
 * fades. Each step is inserted at an absolute time on the sequence from ShinyLabelEffect.Init.
 * Later times are measured from the sequence's length so far.
 */
namespace view.abilities
{
    using DG.Tweening;
    using UnityEngine;
    using view.effects;
    using services;

    public class DestroySpecialsEffect : AbilityDestructiveEffect
    {
        public float timeToDetonate = 1f;
        public float handleOvershoot = 3f;
        public float handleDuration = 1f;
        public float moveLeverY = -.4f;
        public float timeToShake = -.4f;
        public float timeToDestroy = -.4f;
        public float timeToDisappear = .2f;

        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            var entering = GetComponent<ShinyLabelEffect>();
            entering.transform.Find("BeamsThick/Sprite").GetComponent<_2dxFX_Color>()._Color = utils.GameColors.GetAbilityColor(isLeft);
            entering.transform.SetParent(transform);
            entering.transform.localPosition = new Vector3(0, 5f, 0);

            var detonator = entering.transform.Find("Text/Detonator");
            var detonatorBase = detonator.Find("Base");
            var detonatorHandle = detonator.Find("Handle");

            var resolveAbility = entering.Init(null, 0.7f);

            var startDelay = entering.EnterDuration;

            // After the label's entry ends, the detonator is reparented to the effect root, so
            // later motion of the label hierarchy no longer carries it.
            resolveAbility.InsertCallback(startDelay, () => detonator.SetParent(transform));
            resolveAbility.InsertCallback(0.5f, () => SoundsManager.PlaySound(SFX.SFX_BOOSTER_DETONATOR, 0f, 0.9f));

            // InBack with handleOvershoot pulls the handle up slightly before pressing it down to
            // moveLeverY.
            resolveAbility.Insert(timeToDetonate, detonatorHandle.DOLocalMoveY(moveLeverY, handleDuration).SetEase(Ease.InBack, handleOvershoot).SetUpdate(UpdateType.Fixed));
            // timeToShake is negative by default, so this lands 0.4 s after the sequence end. If
            // the handle tween ends last at 1 + 1 = 2 s, time and shakeStart are both 2.4 s.
            time = resolveAbility.Duration(true) - timeToShake;
            var shakeStart = resolveAbility.Duration(true) - timeToShake;
            resolveAbility.Insert(shakeStart, detonator.DOShakePosition(1f, 1f, 50));
            resolveAbility.InsertCallback(shakeStart, () =>
            {
                // Passing true also returns inactive particle objects, which are switched on
                // before they play.
                foreach (var particle in detonator.GetComponentsInChildren<ParticleSystem>(true))
                {
                    particle.gameObject.SetActive(true);
                    particle.Play();
                }
            });

            // The sequence end now includes the 1 s shake, so with the numbers above the fades
            // start at 2.4 + 1 + 0.2 = 3.6 s.
            var beamStart = timeToDisappear + resolveAbility.Duration(true);

            resolveAbility.Insert(beamStart, detonatorHandle.GetComponent<SpriteRenderer>().DOFade(0, .05f));
            resolveAbility.Insert(beamStart, detonatorBase.GetComponent<SpriteRenderer>().DOFade(0, .2f));

            //Destroy the gameobject after the leaving animation finishes
            resolveAbility.AppendCallback(() => { Destroy(gameObject, 3f); });

            return resolveAbility;
        }
    }
}
