/*
 * Flashes a sprite or UI image in a fixed colour: it activates the object, raises its alpha to
 * intensity, drops it back to zero and deactivates the object again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace view.effects {
	public class Flash : MonoBehaviour {

		public float duration = .075f;
		public float intensity = .5f;
		public Color color = Color.white;
		private SpriteRenderer renderer;
		private Image image;

		private bool isAnimatingThisFrame;

		void Awake () {
			renderer = GetComponent<SpriteRenderer>();
			if (renderer != null) {
				renderer.color = new Color(color.r, color.g, color.b, 0);
			} else {
				image = GetComponent<Image>();
				image.color = new Color(color.r, color.g, color.b, 0);
			}
		}

		public Tween Animate (float delay = 0) {
			// A flash that is already requested but has not started yet makes this return null.
			// The flag is cleared in OnStart once the sequence begins playing.
			if (isAnimatingThisFrame) return null;
			isAnimatingThisFrame = true;
			DOTween.Kill(this);
			Toggle(true);
			Sequence sequence = DOTween.Sequence().SetTarget(this).OnStart(() => {
				isAnimatingThisFrame = false;
			});
			if (delay > 0) sequence.AppendInterval(delay);
			if (renderer != null) {
				// A rise with OutCirc is followed by a linear fall, each taking duration, so the
				// default flash lasts 0.15 seconds after any delay.
				sequence.Append(renderer.DOColor(new Color(color.r, color.g, color.b, intensity), duration).SetEase(Ease.OutCirc));
				sequence.Append(renderer.DOColor(new Color(color.r, color.g, color.b, 0), duration).SetEase(Ease.Linear));
			} else {
				sequence.Append(image.DOColor(new Color(color.r, color.g, color.b, intensity), duration).SetEase(Ease.OutCirc));
				sequence.Append(image.DOColor(new Color(color.r, color.g, color.b, 0), duration).SetEase(Ease.Linear));
			}
			sequence.OnComplete(() => {
				Toggle(false);
			});
			return sequence;
		}

		private void Toggle (bool toggle) {
			gameObject.SetActive(toggle);
		}
	}
}
