/*
 * Asks the player for a display name, unless they are connected to Facebook or have already
 * changed their name. In that case Awake skips all setup and Start closes the popup. Typing is
 * limited to a fixed character set. On confirm, the trimmed name is checked for emptiness, bad
 * words and a minimum length per word, then sent to the meta server. The popup closes only when
 * the server reports success.
 */
using Crosstales.BWF;
using Crosstales.BWF.Model;
using network;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace ui.screens
{
	public class PopupEnterYourName : PopupItem
	{
		TMP_InputField inputField;
		Button confirmButton;

		System.Action OnNameChanged;

		void Awake()
		{
			if (controls.MainUser.IsFbConnected || controls.MainUser.Instance.GetUserState().userNameChanged)
			{
				// An early return leaves inputField and confirmButton unassigned, which is
				// harmless because Start closes the popup straight away.
				return;
			}

			inputField = content.GetComponentInChildren<TMP_InputField>();
			confirmButton = content.Find("Background/ConfirmButton").GetComponent<Button>();
			// Pressing submit clicks the confirm button, so both paths share the same validation.
			inputField.onSubmit.AddListener(text =>
			{
				confirmButton.onClick.Invoke();
			});

			var allowedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 !@#$%^&*()_+-=[]?<>";
			// Returning '\0' tells the TMP input field to reject the typed character, so only
			// characters in allowedChars are ever added.
			inputField.onValidateInput = (text, charIndex, addedChar) => allowedChars.Contains(addedChar.ToString()) ? addedChar : '\0';

			confirmButton.onClick.AddListener(() =>
			{
				// The button stays disabled while validation and the request run. Every early exit
				// below turns it back on.
				confirmButton.interactable = false;
				string userName = inputField.text.Trim();
				if (string.IsNullOrEmpty(userName))
				{
					confirmButton.interactable = true;
					return;
				}

				if (BWFManager.Contains(userName, ManagerMask.BadWord))
				{
					confirmButton.interactable = true;
					notifications.NotificationsManager.Instance.EnqueueInfoMessage("This name cannot be used");
					return;
				}
				string normalChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
				// The name is split on single spaces, and only letters and digits are counted in
				// each word. The first word needs at least 3, each later word at least 2. For
				// example, "Al!x Bo" passes (3 and 2) while "Jo Smith" fails. Two spaces in a row
				// produce an empty word, which fails.
				string[] words = userName.Split(' ');
				int wordsCount = 0;
				foreach (var word in words)
				{
					var wordCharCount = 0;
					foreach (var c in word)
					{
						if (normalChars.Contains(c.ToString()))
						{
							wordCharCount++;
						}
					}

					if ((wordsCount == 0 && wordCharCount < 3) || (wordsCount > 0 && wordCharCount < 2))
					{
						notifications.NotificationsManager.Instance.EnqueueInfoMessage("This name is too short");
						confirmButton.interactable = true;
						return;
					}
					wordsCount++;
				}

				MetaGameServerManager.Instance.SetUserName(userName, (response) =>
				{
					if (response.isSuccessful)
					{
						BackClicked();
					}
					else
					{
						// On failure the button is only re-enabled; no message is shown.
						confirmButton.interactable = true;
					}
				});
			});
		}

		void Start()
		{
			// This repeats the Awake check, so a player who needs no name change is sent straight
			// back.
			if (controls.MainUser.IsFbConnected || controls.MainUser.Instance.GetUserState().userNameChanged)
			{
				BackClicked();
			}
		}
	}
}
