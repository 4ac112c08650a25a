/*
 * Shows the in-match settings popup, with music and SFX toggles, a leave-game flow with a
 * confirmation step, contact support, and a hidden debug readout. Awake loads GameSettings, finds
 * child objects by path, wires the buttons, shows the main panel, and applies the stored music and
 * SFX flags. Each toggle writes the settings back through GameSettings.Set at once. The leave
 * button only opens the confirmation panel, and its YES button runs LeaveGame. Every frame, Escape
 * backs out one level and the leave buttons are re-checked against whose turn it is.
 */
using System;
using utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using services;
using controls;
using DG.Tweening;
using Match3Engine.Data;


namespace ui.screens
{
	public class PopupInGameSettingsView : MonoBehaviour
	{
		public Action leaveGame;
		GameSettings settings;

		/// <summary>
		/// Stays false until InitButtons finishes, so UpdateButtonsActivity does nothing before the
		/// button objects and listeners exist.
		/// </summary>
		bool initialized = false;


		GameObject containerMain;
		GameObject containerConfirm;
		

		/// <summary>
		/// Index 0 is the button shown while the option is on, and clicking it turns the option
		/// off. Index 1 is shown while it is off, and clicking it turns the option on.
		/// </summary>
		GameObject[] musicObjects = new GameObject[2];
		GameObject[] sfxObjects = new GameObject[2];

		Button buttonLeave;
		Button buttonSupport;
		Button buttonLeaveConfirmation;


		void Awake()
		{
			settings = GameSettings.Get();
			GetRelevantComponents();
			InitButtons();
			UpdateButtonsActivity();
			// Must run after GetRelevantComponents, because it uses both containers. It starts the
			// popup on the main panel.
			ConfirmExit(false);

			// SetMusic and SetSFX also call SaveSettings, so Awake writes the loaded settings back
			// once.
			SetMusic(settings.music);
			SetSFX(settings.sfx);
		}

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// The first Escape closes the confirmation panel and returns to the main panel.
				// Escape from the main panel hides the whole popup.
				if (containerConfirm.gameObject.activeSelf)
				{
					ConfirmExit(false);
				}
				else
				{
					ExitPopup();
				}
			}



			// Runs every frame, so the leave buttons follow turn changes while the popup is open.
			UpdateConcedeButtons();
		}

		public void Show()
		{
			gameObject.SetActive(true);
			buttonLeave.interactable = true;
			// UpdateConcedeButtons overwrites this text and the interactable state whenever an
			// active game exists.
			buttonLeave.GetComponentInChildren<TMP_Text>().text = "Leave game";

			UpdateConcedeButtons();

		}

		void GetRelevantComponents()
		{
			containerMain = transform.Find("Settings").gameObject;
			containerConfirm = transform.Find("ExitConfirmation").gameObject;

			musicObjects[0] = containerMain.transform.Find("Music/Button").gameObject;
			musicObjects[1] = containerMain.transform.Find("Music/ButtonOff").gameObject;
			sfxObjects[0] = containerMain.transform.Find("SFX/Button").gameObject;
			sfxObjects[1] = containerMain.transform.Find("SFX/ButtonOff").gameObject;
		}
		void InitButtons()
		{

			transform.Find("ButtonBack").GetComponent<Button>().onClick.AddListener(ExitPopup);

			buttonLeave = containerMain.transform.Find("ButtonLeave").GetComponent<Button>();
			buttonSupport = containerMain.transform.Find("ContactSupport").GetComponent<Button>();
			buttonLeaveConfirmation = containerConfirm.transform.Find("ButtonYES").GetComponent<Button>();
			

			// During the NotStarted onboarding phase the leave button is hidden. LeaveGame handles
			// that phase by skipping the tutorial.
			if (Onboarding.Phase == OnboardingState.NotStarted)
			{
				buttonLeave.gameObject.SetActive(false);
            }

			buttonLeave.onClick.AddListener(OnButtonLeaveClicked);
			buttonSupport.onClick.AddListener(ContactSupportClicked);


			containerConfirm.transform.Find("ButtonNO").GetComponent<Button>().onClick.AddListener(() => ConfirmExit(false));
			buttonLeaveConfirmation.onClick.AddListener(LeaveGame);

			musicObjects[0].GetComponent<Button>().onClick.AddListener(() => SetMusic(false));
			musicObjects[1].GetComponent<Button>().onClick.AddListener(() => SetMusic(true));
			sfxObjects[0].GetComponent<Button>().onClick.AddListener(() => SetSFX(false));
			sfxObjects[1].GetComponent<Button>().onClick.AddListener(() => SetSFX(true));


			initialized = true;

			Button debugButton = containerMain.transform.Find("DebugButton").GetComponent<Button>();
			debugButton.onClick.AddListener(ToggleDebug);



		}

		void ContactSupportClicked()
		{
			Debug.Log("ContactSupportClicked");
			var mailId = ErrorHandler.Instance.SendCustomLogToServer();

			EMailWrapper.SendEmail("mailId: " + mailId);
		}

		/// <summary>
		/// Counts debug-button clicks. The first four clicks only increment it, from 0 up to 4.
		/// From the fifth click onward, 4 &gt; 3 holds, so DebugText is filled with the two
		/// players' rating values.
		/// </summary>
		int debugCount = 0;
		void ToggleDebug()
		{
			if (debugCount > 3)
			{
				UserState myUserState = MainUser.Instance.GetUserState();
				UserState otherUserState = MainUser.GetOtherPlayer(AppManager.Instance.activeGame.lastRoomData);

				containerMain.transform.Find("DebugText").GetComponent<Text>().text = string.Format("ASR-{0} RSR-{1} OSR-{2} ORSR-{3} AIL-{4}",
					myUserState.absoluteSR, myUserState.relativeSR, otherUserState.absoluteSR, otherUserState.relativeSR, otherUserState.activityLevel, myUserState.activityLevel);
			}
			else
			{
				debugCount++;
			}
		}


		void UpdateButtonsActivity()
		{
			if (!initialized)
			{
				return;
			}

			musicObjects[0].SetActive(settings.music);
			musicObjects[1].SetActive(!settings.music);
			sfxObjects[0].SetActive(settings.sfx);
			sfxObjects[1].SetActive(!settings.sfx);

		}

		public void HideLeaveButton()
		{
			buttonLeave.gameObject.SetActive(false);
		}

		void SetMusic(bool val)
		{
			settings.music = val;
			UpdateButtonsActivity();
			SaveSettings();
		}
		void SetSFX(bool val)
		{
			settings.sfx = val;
			UpdateButtonsActivity();
			SaveSettings();
		}



		void ContactSupport()
		{
			EMailWrapper.SendEmail(null);
		}





		/// <summary>
		/// With true, it hides the main panel and the back button and shows the confirmation. With
		/// false, it does the reverse.
		/// </summary>
		void ConfirmExit(bool val)
		{

			containerMain.SetActive(!val);
			transform.Find("ButtonBack").gameObject.SetActive(!val);
			containerConfirm.SetActive(val);
		}


		void SaveSettings()
		{
			GameSettings.Set(settings);
		}

		public void LeaveGame()
		{
			if (Onboarding.Phase == OnboardingState.NotStarted)
			{
				Onboarding.SkipTutorial();
				ExitPopup();

				return;
			}

			// The owner must assign leaveGame before the YES button is pressed, because the
			// delegate is invoked without a null check.
			leaveGame();
			ExitPopup();
		}

		public void UpdateConcedeButtons()
		{
			// With no active game, the buttons keep their current state and text.
			if (AppManager.Instance.activeGame == null || AppManager.Instance.activeGame.game == null)
			{
				return;
			}

			//Disable concede button on opponent's turn
			if (Configurations.general.disableConcedeOnOpponentTurn && !AppManager.Instance.activeGame.game.IsCurrentPlayerLocal)
			{
				buttonLeave.interactable = false;
				buttonLeaveConfirmation.interactable = false;

				// The size tag is TextMeshPro rich text, which shrinks the second line.
				buttonLeave.GetComponentInChildren<TMP_Text>().text = "Leave Game\n<size=34>Not your turn</size>";
				buttonLeaveConfirmation.GetComponentInChildren<TMP_Text>().text = "Leave\n<size=34>Not your turn</size>";
            }
            else
			{
				buttonLeave.interactable = true;
				buttonLeaveConfirmation.interactable = true;

				buttonLeave.GetComponentInChildren<TMP_Text>().text = "Leave Game";
				buttonLeaveConfirmation.GetComponentInChildren<TMP_Text>().text = "Leave";
            }
		}

		public void ExitPopup()
		{
			gameObject.SetActive(false);
		}

		private void OnButtonLeaveClicked()
		{
			ConfirmExit(true);
        }
	}
}
