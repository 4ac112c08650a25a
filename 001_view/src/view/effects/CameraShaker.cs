/*
 * Shakes the camera once per second with a DOTween sequence of five 0.05-second fragments that
 * pulse its orthographic size and jolt its local position diagonally.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using view;

namespace view.effects {
	public class CameraShaker : MonoBehaviour {
		private Camera camera;

		public float strength = 1;

		void Start () {
			camera = GetComponent<Camera>();
			InvokeRepeating("Shake", 0, 1);
		}

		void Shake () {
			float originalSize = camera.orthographicSize;
			Sequence shakeOnce = DOTween.Sequence();
			float fragmentDuration = 0.05f;
			float delta = 0.2f;
			List<float> factors = new List<float>(){ 1, .8f, 1.1f, .9f, 1.05f, 1 };
			List<float> axises = new List<float>(){ 0, 1f, -.2f, .8f, -.4f, 0 };

			for (int i = 0; i < factors.Count - 1; i++) {
				float factorA = factors[i];
				float factorB = factors[i + 1];
				// Fragment i scales from factors[i] to factors[i+1] of the size read when the
				// shake began, e.g. 10 to 8 for i=0.
				shakeOnce.Insert(i * fragmentDuration, DOVirtual.Float(originalSize * factorA, originalSize * factorB, fragmentDuration, (va) => {
					camera.orthographicSize = va;
				}));
				Vector3 position = camera.transform.localPosition;
				// The final axis value 0 returns the camera to x=y=0.
				position.x = delta * axises[i + 1];
				position.y = delta * axises[i + 1];
				shakeOnce.Insert(i * fragmentDuration, camera.transform.DOLocalMove(position, fragmentDuration, false));
			}
		}
	}
}
