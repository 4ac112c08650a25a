/*
 * Shows or hides a pulsing sign. Showing activates the object, fades its canvas group in over 0.2
 * s and loops the icon's alpha back and forth. Hiding stops the icon tweens and deactivates the
 * object.
 */
namespace view.disconnectSign
{
	using DG.Tweening;
	using services;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class DisconnectSign : MonoBehaviour
	{
		protected bool isActive;
		protected CanvasGroup canvasGroup;
		protected TMP_Text text;
		protected Image icon;
		private bool isInitialized;
		private bool isDestroyed;
		
		protected virtual void Awake()
		{
			SetState(false);
		}

		public void SetState(bool show)
		{
			// Calls after OnDestroy do nothing, so no tween starts on a destroyed object.
			if (isDestroyed)
			{
				return;
			}
			Init();
			
			if (show)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}
		
		private void Init()
		{
			if (isInitialized)
			{
				return;
			}
			
			// Components are looked up once, on the first SetState, and the text child starts
			// hidden.
			isInitialized = true;

			canvasGroup = GetComponent<CanvasGroup>();
			icon = transform.GetComponent<Image>();
			text = GetComponentInChildren<TMP_Text>(true);
			text.gameObject.SetActive(false);
		}

		private void OnDestroy()
		{
			isDestroyed = true;
		}

		private void Show()
		{
			if (isActive)
			{
				icon.color = new Color(1,1,1, 0);
			}
			icon.DOFade(1f, 0.3f).SetLoops(-1, LoopType.Yoyo);
				
			isActive = true;
			gameObject.SetActive(true);
			canvasGroup.alpha = 0;
			canvasGroup.DOFade(1f, 0.2f);
		}

		private void Hide()
		{
			icon.DOKill();
			isActive = false;
			gameObject.SetActive(false);
		}
	}
}
