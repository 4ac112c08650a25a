/*
 * Drives a spotlight overlay: a masked Spot child that scales in at a given position over an
 * optional dimming Backdrop. Focus and ShowOnlyBackdrop activate the object, and Close fades and
 * deactivates it. StopFocus shrinks the spot while leaving the backdrop dimmed. Every motion takes
 * 0.3 s.
 */
using UnityEngine;
using DG.Tweening;
using controls;
using utils;
using services;

namespace view.effects
{
	public class SpotHighlightFocus : MonoBehaviour
	{
		private const float SPOT_MOTION_DURATION = 0.3f;
		private const float BACKDROP_OPACITY = 0.6f;
		
		private Transform spot;
		private SpriteRenderer backdrop;
		
		private SpriteMask spotMask;
		
		private Sequence fadeOutTween;

		/// <summary>
		/// Starts with the backdrop transparent and the object inactive. The Spot child must exist,
		/// since its SpriteMask is read here.
		/// </summary>
		private void Awake()
		{
			spot = transform.Find("Spot");
			if (transform.Find("Backdrop") != null)
			{
				backdrop = transform.Find("Backdrop").GetComponent<SpriteRenderer>();
				backdrop.DOFade(0f, 0f);
			}

			gameObject.SetActive(false);
			spotMask = spot.GetComponent<SpriteMask>();
		}

		public void SetSize(float size)
		{
			spotMask.size = Vector2.one * size;
		}
		
		public void SetSize(float sizeX, float sizeY)
		{
			spotMask.size = new Vector3(sizeX, sizeY);
		}

		public void KillTween()
		{
			spotMask.transform.DOKill(false);
		}

		/// <summary>
		/// Adds 0.2 to the scale and yoyos forever, so a spot at scale 1 pulses between 1 and 1.2
		/// until KillTween stops it.
		/// </summary>
		public void TweenScale()
		{
			spot.transform.DOScale(Vector3.one * 0.2f, 0.5f).SetRelative(true).SetLoops(-1, LoopType.Yoyo);
		}
		
		public Sequence Focus(Vector3 position, bool tweenScale = false)
		{
			var seq = DOTween.Sequence();
			seq.AppendCallback(() =>
			{
				gameObject.SetActive(true);
				// Killing a pending Close without completing it keeps its deactivate callback from
				// hiding the spot that this Focus just showed.
				if (fadeOutTween != null)
				{
					fadeOutTween.Kill(false);
				}
				spot.localPosition = position;
			});
			seq.Insert(0, spot.DOScale(1f, SPOT_MOTION_DURATION));
			if (backdrop != null)
			{
				seq.Insert(0, backdrop.DOFade(BACKDROP_OPACITY, SPOT_MOTION_DURATION));
			}

			if (tweenScale)
			{
				seq.AppendCallback(TweenScale);
			}

			return seq;
		}

		public Sequence Close()
		{
			fadeOutTween = DOTween.Sequence();
			if (backdrop != null)
			{
				fadeOutTween.Insert(0, backdrop.DOFade(0f, SPOT_MOTION_DURATION));
			}
			fadeOutTween.Insert(0, spot.DOScale(0f, SPOT_MOTION_DURATION));
			fadeOutTween.AppendCallback(() => { gameObject.SetActive(false); });
			return fadeOutTween;
		}

		public Sequence ShowOnlyBackdrop()
		{
			gameObject.SetActive(true);
			var seq = DOTween.Sequence();
			seq.Append(backdrop.DOFade(BACKDROP_OPACITY, SPOT_MOTION_DURATION));
			return seq;
		}

		/// <summary>
		/// Reuses fadeOutTween, so a later Focus also kills this shrink. The object stays active
		/// afterwards.
		/// </summary>
		public Sequence StopFocus()
		{
			fadeOutTween = DOTween.Sequence();
			if (backdrop != null)
			{
				fadeOutTween.Insert(0, backdrop.DOFade(BACKDROP_OPACITY, SPOT_MOTION_DURATION));
			}

			fadeOutTween.Insert(0, spot.DOScale(0f, SPOT_MOTION_DURATION));
			return fadeOutTween;
		}
	}
}
