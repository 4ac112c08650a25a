/*
 * Swaps the SpriteRenderer on this object to greyMaterial as soon as the component wakes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using view;

namespace view.effects{
	public class GreyControl : MonoBehaviour {

		public Material defaultMaterial;
		public Material greyMaterial;

		_2dxFX_HSV hsv;
		SpriteRenderer renderer;

		void Awake () {
			hsv = GetComponent<_2dxFX_HSV>();
			renderer = GetComponent<SpriteRenderer>();
			renderer.material = greyMaterial;
		}
	}
}
