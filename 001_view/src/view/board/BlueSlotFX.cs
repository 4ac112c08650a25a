/*
 * Runs a looping ambient effect on a board slot: a glow sprite fades in and out, and a particle
 * burst replays at random intervals. Enabling the object schedules both loops with random start
 * delays through DOTween delayed calls, and each particle emission schedules the next one.
 * Disabling or destroying the object kills the two stored loop tweens.
 */
using UnityEngine;
using DG.Tweening;
using utils;

namespace view.board
{
	public class BlueSlotFX : MonoBehaviour
	{
		/// <summary>
		/// Shared by every instance and loaded from Resources only by an Awake that finds it still
		/// null.
		/// </summary>
		private static Material newMat;

		private static Material parMat;

		private SpriteRenderer glow;

		private ParticleSystem particles;

		private ParticleSystemRenderer particleRenderer;

		private Tween glowLoop;

		private Tween particleLoop;

		private const float GLOW_INTENSITY = 0.6f;

		private const float GLOW_LOOP_DURATION = 1.5f;

		private const float MAX_DURATION_BETWEEN_PARTICLES = 8f;

		private const float MIN_DURATION_BETWEEN_PARTICLES = 3f;

		private void Awake()
		{
			if (newMat == null)
			{
				newMat = Resources.Load("Prefabs/slots/BlueAdd", typeof(Material)) as Material;
			}
			if (parMat == null)
			{
				parMat = Resources.Load("Prefabs/effects/MasterfulMoveParticle", typeof(Material)) as Material;
			}
			glow = base.transform.Find("Glow").GetComponent<SpriteRenderer>();
			particles = base.transform.Find("Particles").GetComponent<ParticleSystem>();
			particleRenderer = particles.GetComponent<ParticleSystemRenderer>();
		}

		private void OnEnable()
		{
			DOVirtual.DelayedCall(0.01f, delegate
			{
				ResetMaterials();
			});
			glowLoop = DOVirtual.DelayedCall(UnityEngine.Random.Range(0.1f, 1.5f), delegate
			{
				StartGlowing();
			});
			particleLoop = DOVirtual.DelayedCall(UnityEngine.Random.Range(MIN_DURATION_BETWEEN_PARTICLES, MAX_DURATION_BETWEEN_PARTICLES), delegate
			{
				EmitParticles();
			});
		}

		private void OnDisable()
		{
			KillTweens();
		}

		private void OnDestroy()
		{
			KillTweens();
		}

		private void EmitParticles()
		{
			// Each gap is drawn between 3 and 8 seconds, so bursts stay irregular.
			particleLoop = DOVirtual.DelayedCall(UnityEngine.Random.Range(MIN_DURATION_BETWEEN_PARTICLES, MAX_DURATION_BETWEEN_PARTICLES), delegate
			{
				EmitParticles();
			});
			ResetMaterials();
			particles.Play();
		}

		private void StartGlowing()
		{
			ResetMaterials();
			glow.color = new Color(1f, 1f, 1f, 0f);
			// An infinite Yoyo loop takes alpha from 0 up to 0.6 over 1.5 s and back again.
			// Storing it in glowLoop replaces the finished start delay, so KillTweens stops the
			// fade itself.
			glowLoop = glow.DOFade(GLOW_INTENSITY, GLOW_LOOP_DURATION).SetLoops(-1, LoopType.Yoyo);
		}

		private void ResetMaterials()
		{
			particleRenderer.material = parMat;
			particleRenderer.sortingOrder = 2;
			glow.material = newMat;
			glow.sortingOrder = 2;
		}

		private void KillTweens()
		{
			if (glowLoop != null)
			{
				glowLoop.Kill();
			}
			if (particleLoop != null)
			{
				particleLoop.Kill();
			}
		}
	}
}
