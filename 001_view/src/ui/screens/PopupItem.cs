/*
 * Base for popups that animate in over a dimmed backdrop and animate out again. Enter calls
 * InitEnter to reset state and hook clicks, then fades the backdrop up to backdropOpacity while
 * the content scales up from zero, and fires entered at the end. Exit stops this popup's tweens,
 * fades everything out, then may destroy the object before firing exited.
 */
using System;
using System.Collections.Generic;
using utils;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using controls;
using services;

namespace ui.screens
{
	public abstract class PopupItem : MenuItem
	{
		public List<AppPlace> allowedPopupOnTop { get; protected set; }

		public Transform content
		{
			get
			{
				if (_content == null)
					_content = transform.Find("Content");

				return _content;
			}
		}

		public Image backdrop
		{
			get
			{
				if (_backdrop == null)
				{
					_backdrop = transform.Find("Backdrop").GetComponent<Image>();
				}

				return _backdrop;
			}
		}

		public Button buttonBack
		{
			get
			{
				if (_buttonBack == null)
				{
					Transform buttonTransform = GetBackButton();

					if (buttonTransform != null)
					{
						_buttonBack = buttonTransform.GetComponent<Button>();
					}
				}

				return _buttonBack;
			}
		}

		public Action exited;
		public Action entered;
		public bool destroyOnExit = true;
		public bool isExitBackdrop = true;

		public float backdropOpacity = 0.75f;
		public bool bringAllRenderesToFront = false;

		Transform _content;
		Image _backdrop;
		Button _buttonBack;

		public override Tween Enter()
		{
			InitEnter();			
			// Content starts at zero scale so the OutBack tween grows it to full size.
			content.localScale = Vector3.zero;

			Sequence seq = DOTween.Sequence().SetTarget(this);

			SoundsManager.PlaySound(SFX.SFX_ONBOARDING_BUBBLE_APPEAR, 0f, 0.9f);

			seq.Insert(0, backdrop.DOFade(backdropOpacity, 0.3f));
			seq.Insert(0, content.DOScale(1, 0.3f).SetEase(Ease.OutBack));


			// The callback sits at the sequence's current length, 0.3s, so entered fires after
			// both tweens finish.
			seq.InsertCallback(seq.Duration(), () =>
			{
				if (entered != null)
				{
					entered();
				}
			});


			return seq;
		}

		void Start()
		{
			if (bringAllRenderesToFront)
			{
				var renderers = transform.GetComponentsInChildren<Renderer>(true);
				// For example, with 2 entries in Popups the offset is 200, so a renderer at order
				// 5 moves to 205.
				var renderersOffset = AppManager.Flow.Popups.Count * 100;
                foreach (var r in renderers)
                {
					r.sortingOrder += renderersOffset;
				}

				var canvases = transform.GetComponentsInChildren<Canvas>(true);
                foreach (var r in canvases)
                {
					r.sortingOrder += renderersOffset;
				}

            }
        }

        public override Tween Exit()
		{
			if (gameObject != null)
			{
				Debug.LogFormat("PopupItem Exit {0}", gameObject.name);
			}

			// Kills tweens targeted at this popup, such as an unfinished Enter, so the exit fade
			// starts from the current state.
			DOTween.Kill(this, false);
			Sequence seq = DOTween.Sequence().SetTarget(this);


        // Without a Backdrop child no fade is built, so exited fires at once and an empty sequence
        // is returned.
        if (gameObject == null || transform.Find("Backdrop") == null)
        {
				if (exited != null)
				{
					exited();
				}
				
				return seq;
			}

			seq.Insert(0, backdrop.DOColor(new Color(0, 0, 0, 0), 0.25f));
			seq.Insert(0, content.GetComponent<CanvasGroup>().DOFade(0, 0.25f));
			seq.OnComplete(() =>
			{
				if (destroyOnExit)
					Destroy(gameObject);


				if (exited != null)
				{
					exited();
				}
			});


			return seq;
		}

		protected void InitEnter()
		{
			hasBackCLicked = false;

			if (buttonBack != null)
				buttonBack.onClick.AddListener(BackClicked);

			// Exit fades the content through this CanvasGroup, and alpha is set back to 1 after an
			// earlier fade to 0.
			if (content.GetComponent<CanvasGroup>() == null)
				content.gameObject.AddComponent<CanvasGroup>();

			content.GetComponent<CanvasGroup>().alpha = 1;


			if (backdrop.GetComponent<Button>() != null)
				backdrop.GetComponent<Button>().onClick.AddListener(() => { if (isExitBackdrop) { BackClicked(); } });

			// Clearing the backdrop lets DOFade rise from zero to backdropOpacity.
			backdrop.color = Color.clear;
		}

		protected virtual Transform GetBackButton()
		{
			// A null result leaves buttonBack null, so no back listener is added.
			return content.transform.Find("ButtonBack");
		}
	}
}
