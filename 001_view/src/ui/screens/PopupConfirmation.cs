/*
 * Shows a yes/no confirmation whose message and optional button labels come from SetText. The
 * first click on either button disables both buttons. Yes only calls onYes and leaves the popup
 * open. No closes the popup through BackClicked and then calls onNo. A reused instance keeps its
 * buttons disabled until ResetButtons re-enables them.
 */
using System;
using DG.Tweening;
using services;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ui.screens
{
	public class PopupConfirmation : PopupItem
	{
		private TMP_Text contentText;

		public Action onNo;
		public Action onYes;

		private Button yesButton;
		private Button noButton;

		public PopupConfirmation()
		{
		}

		protected virtual void Awake()
		{
			appPlace = AppPlace.PopupConfirmation;

			contentText = content.Find("Background/Text").GetComponent<TMP_Text>();
			yesButton = content.Find("Background/Buttons/YesButton").GetComponent<Button>();
			noButton = content.Find("Background/Buttons/NoButton").GetComponent<Button>();

			yesButton.onClick.AddListener(() =>
			{
				yesButton.interactable = false;
				noButton.interactable = false;

				if (onYes != null)
				{
					onYes();
				}
			});

			noButton.onClick.AddListener(() =>
			{
				yesButton.interactable = false;
				noButton.interactable = false;

				BackClicked();

				if (onNo != null)
				{
					onNo();
				}
			});
		}

		public void SetText(string content, string yesText = null, string noText = null)
		{
			contentText.text = content;

			// Passing null keeps the label the button already shows.
			if (yesText != null) yesButton.GetComponentInChildren<TMP_Text>().text = yesText;
			if (noText != null) noButton.GetComponentInChildren<TMP_Text>().text = noText;
		}

		public void Close()
		{
			BackClicked();
		}

		public void ResetButtons()
		{
			yesButton.interactable = true;
			noButton.interactable = true;
		}
	}
}
