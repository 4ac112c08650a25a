/*
 * Builds the DOTween sequence for the cross-attack ability: a cannon drops in, turns toward the
 * first target, charges up with glow and particles, fires a lightning beam with recoil, then rises
 * away before the effect object is destroyed. GetEffect starts from the sequence returned by the
 * ShinyLabelEffect on the same object and inserts each step at an absolute time. Several of those
 * times are measured from the sequence's length at that point, so adding tweens earlier shifts
 * every later step. The out time is the moment the bullet is hidden, bulletFireDuration after
 * firing.
 */
namespace view.abilities
{
    using UnityEngine;
    using DG.Tweening;
    using view.effects;
    using services;
    using utils;

    public class CrossAttackEffect : AbilityDestructiveEffect
    {
        public float shotOvershoot = 1f;

        public float cannonDisappearDuration = 0.2f;
        public float cannonAppearDuration = 0.2f;
        public float aimDuration = 0.5f;
        public float chargeDuration = 1.5f;
        public float shakeDuration = 3f;
        public float recoilStartDuration = 0.1f;
        public float recoilEndDuration = 0.5f;
        public float bulletFireDuration = 0.2f;
        public float cannonStartY = 7f;
        public float shakeStrength = 0.2f;
        public int shakeVibration = 20;

        public float chargeDelay = 0.3f;
        public float cannonDelay = 0.75f;
        public float shootDelay = 0.3f;
        public float explodeDelay = 0.5f;
        public float disappearDelay = 1f;

        public float recoil = 0.5f;
        public float crossTargetScale = 0.7f;

        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            var entering = GetComponent<ShinyLabelEffect>();
            entering.transform.Find("BeamsThick/Sprite").GetComponent<_2dxFX_Color>()._Color = GameColors.GetAbilityColor(isLeft);
            entering.transform.SetParent(transform);
            var cannon = transform.Find("Cannon");

            var bullet = cannon.Find("Bullet");

            var glow = bullet.Find("Glow").GetComponent<SpriteRenderer>();

            var particlesGlow = bullet.Find("Particles").GetComponent<ParticleSystem>();
            var particlesBubbles = bullet.Find("Particles/Bubble").GetComponent<ParticleSystem>();
            var particlesGun = cannon.Find("Image/Particles").GetComponent<ParticleSystem>();

            var startDelay = entering.EnterDuration;
            // Only the first target is used, and an empty array throws here.
            var targetPosition = targetPositions[0];

            // This is read before the cannon is moved to cannonStartY, so the drop-in tween brings
            // it back to its resting height.
            var cannonInitialY = cannon.transform.localPosition.y;


            // The direction is measured from the cannon's resting world position, because the
            // cannon has not been moved yet.
            Vector3 shotDirection = targetPosition - cannon.position;
            // The +90 makes a zero rotation aim straight down. A target below gives atan2 = -90,
            // so angle = 0; a target to the right gives 90, which turns down into right.
            // Vector3.up rotated by this angle therefore points away from the target.
            var angle = Mathf.Rad2Deg * (Mathf.Atan2(shotDirection.y, shotDirection.x)) + 90;

            cannon.transform.localPosition = Vector3.up * cannonStartY;
            glow.color = new Color(1f, 1f, 1f, 0f);

            var resolveAbility = entering.Init(null, 0.9f);
            resolveAbility.InsertCallback(0f, () => SoundsManager.PlaySound(SFX.SFX_BOOSTER_LASER_BEAM, 0f, 0.9f));
            resolveAbility.Insert(startDelay + cannonDelay, cannon.DOLocalMoveY(cannonInitialY, cannonAppearDuration).SetEase(Ease.OutBack));
            // LocalAxisAdd adds the angle to the current rotation, so the cannon is aimed
            // correctly only if it starts unrotated.
            resolveAbility.Insert(startDelay + cannonDelay + cannonAppearDuration + 0.2f, cannon.DOLocalRotate(new Vector3(0, 0, angle), cannonAppearDuration / 2, RotateMode.LocalAxisAdd).SetEase(Ease.OutBack));
            // Duration(true) is the end of the sequence so far. Charging therefore starts
            // chargeDelay after whichever ends last: the aim rotation or the label's own tweens.
            var chargeStart = resolveAbility.Duration(true) + chargeDelay;
            // Integer division gives a vibrato of 20 / 4 = 5, at a quarter of the shake strength.
            resolveAbility.Insert(chargeStart, cannon.Find("Image").DOShakePosition(shakeDuration, shakeStrength / 4, shakeVibration / 4));
            resolveAbility.Insert(chargeStart, glow.DOFade(1f, chargeDuration));
            resolveAbility.InsertCallback(chargeStart, () => { particlesGlow.Play(true); particlesGun.Play(true); });
            resolveAbility.Insert(chargeStart, DOVirtual.Float(0f, 5f, chargeDuration, value => particlesBubbles.startLifetime = value));

            var shootingStart = chargeStart + chargeDuration + shootDelay;
            resolveAbility.InsertCallback(shootingStart - 0.1f, () =>
            {
                var target = PrefabManager.GetPrefab<Beam>(PrefabTypes.Effects.LightningBeam);
                target.transform.SetParent(transform);
                target.transform.localScale = Vector3.one * 0.5f;
                target.transform.position = targetPosition;

                // Subtracting the away-from-target vector puts the beam origin shotOvershoot units
                // past the barrel edge, toward the target.
                var edgeGun = cannon.Find("Edge").position - Quaternion.Euler(0, 0, angle) * Vector3.up * shotOvershoot;
                target.Shoot("lightning", edgeGun, 2f);
            });
            resolveAbility.Insert(shootingStart, cannon.DOShakePosition(shakeDuration, shakeStrength, shakeVibration));
            // This is a relative world move of recoil units away from the target, taken from the
            // same rotated up vector.
            resolveAbility.Insert(shootingStart, cannon.DOMove(Quaternion.Euler(0, 0, angle) * (recoil * Vector3.up), recoilStartDuration).SetRelative(true));
            time = shootingStart + bulletFireDuration;
            resolveAbility.InsertCallback(shootingStart, () =>
            {
                // Passing false replays only the gun system, not its children.
                particlesGun.Play(false);
                var indicator = PrefabManager.InstantiatePrefab<Transform>(PrefabTypes.Abilities.CrossAttackTarget);
                indicator.transform.SetParent(transform);
                indicator.transform.position = targetPosition;
            });
            resolveAbility.InsertCallback(time, () => bullet.gameObject.SetActive(false));

            // The sequence end now includes the 3 s shakes that start at shootingStart, so the
            // cannon rises out about disappearDelay after they finish.
            var beamStart = resolveAbility.Duration(true) + disappearDelay;
            resolveAbility.Insert(beamStart, cannon.DOLocalMoveY(cannonStartY, cannonDisappearDuration));
            resolveAbility.AppendCallback(() =>
            {
                foreach (var particle in cannon.GetComponentsInChildren<ParticleSystem>())
                {
                    particle.Stop(true);
                }

                // The 3 s delay lets the stopped particles fade out before the object is removed.
                Destroy(gameObject, 3f);
            });

            return resolveAbility;
        }
    }
}
