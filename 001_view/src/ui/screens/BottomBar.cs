/*
 * Slides a bottom bar panel up and down with DOTween and manages a video button on it. Awake finds
 * the child controls, hides the video button, and subscribes to a Countdown on that button, so
 * that when the countdown completes the button is shown again, enabled, cleared of text and given
 * saturation 1. Show and Hide each kill any running tween first, so a newer call replaces one
 * still in flight.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ui.screens
{
	public class BottomBar : MonoBehaviour
    {
		public Button backButton;

        private Button videoButton;
		private TextMeshProUGUI barText;
		private RectTransform rectTransform;
		public Action<bool> onVideoFinish;
		private utils.Countdown countdown;

		void Awake()
		{
			// Children named "ButtonBack" and "ButtonVideo" must exist; otherwise Find returns
			// null and Awake throws.
			backButton = transform.Find("ButtonBack").GetComponent<Button>();
            videoButton = transform.Find("ButtonVideo").GetComponent<Button>();

			rectTransform = GetComponent<RectTransform>();
			barText = GetComponentInChildren<TextMeshProUGUI>();
            HideRewardVideoButton();
            
			videoButton.onClick.AddListener(OnWatchVideoClicked);
			countdown = videoButton.GetComponent<utils.Countdown>();
            countdown.onCountdownComplete += TryToShowAdsButton;
        }

		public void Show(string text = "", TextAlignmentOptions anchor = TextAlignmentOptions.Center)
		{
			// Killing without completing drops a pending Hide OnComplete, so a slide-down
			// interrupted by Show will not later deactivate the bar.
			rectTransform.DOKill();
			gameObject.SetActive(true);
			barText.text = text;
			barText.alignment = anchor;
			// Moves from the current position to anchored y 0 over 0.6 seconds; -250 in Hide is
			// the hidden position.
			rectTransform.DOAnchorPosY(0, 0.6f);
        }

		public void TryToShowAdsButton()
		{
			barText.text = string.Empty;
			videoButton.gameObject.SetActive(true);
			TextMeshProUGUI text = videoButton.GetComponentInChildren<TextMeshProUGUI>();
			videoButton.interactable = true;
			text.text = string.Empty;
			videoButton.GetComponent<_2dxFX_HSV>()._Saturation = 1f;
		}

		public void Hide(bool immediate = false, bool shouldDeactivate = false)
		{
			rectTransform.DOKill();
			if (immediate)
			{
				// Snaps straight to the hidden position, also resetting x to 0, unlike the tween,
				// which changes only y.
				rectTransform.anchoredPosition = new Vector3(0, -250);
				HideRewardVideoButton();
				if (shouldDeactivate)
				{
					gameObject.SetActive(false);
				}
			}
			else
			{
				// The button hide and optional deactivation wait until the slide-down finishes.
				rectTransform.DOAnchorPosY(-250f, 0.6f).OnComplete(() =>
				{
					HideRewardVideoButton();
					if (shouldDeactivate)
					{
						gameObject.SetActive(false);
					}
				});
			}
		}

		private void OnWatchVideoClicked()
		{
        }

		void OnAdFinish(bool finished)
		{
			if (onVideoFinish != null)
			{
				onVideoFinish(finished);
			}
		}

		public void HideRewardVideoButton()
		{
			videoButton.gameObject.SetActive(false);
		}
    }
}
