/*
 * Shows the settings popup, which edits local audio settings and server-backed user preferences.
 * Awake first loads GameSettings, then finds controls by hierarchy path, wires the buttons, fills
 * the debug texts and paints the toggles. The order matters, because UpdateButtonsActivity does
 * nothing until InitButtons has set initialized. Music and sfx live only in the local
 * GameSettings. New UI, friend notifications and challenges from non-friends live in the user
 * state and are also sent to the meta game server. Every toggle goes through Set, which repaints
 * the buttons and saves. A successful server reply repaints and saves again.
 */
using services;
using network;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using controls;
using utils;
using services.social;

using Match3Engine;
using Match3Engine.Data;

namespace ui.screens
{
    public class PopupSettingsView : PopupItem
    {
        private GameSettings settings;
        private bool initialized = false;

        Transform containerMain;

        private TMP_Text playerID;
        private TMP_Text clientVersion;
        private Button musicButton;
        private Button sfxButton;
        private Button newUIButton;
        private Button notifyFriendsButton;
        private Button allowChallengesButton;

        private GameObject[] notifyFriendsObjects = new GameObject[2];
        private GameObject[] allowChallengesObjects = new GameObject[2];
        private Transform playGames;

        private void Awake()
        {
            this.settings = GameSettings.Get();
            GetRelevantComponents();
            InitButtons();
            InitTexts();
            UpdateButtonsActivity();
        }

        private void GetRelevantComponents()
        {
            // These paths must match the prefab hierarchy; Transform.Find returns null for a
            // missing child, so the GetComponent call after it would throw a
            // NullReferenceException.
            containerMain = content.Find("Panel/Main");
            playerID = containerMain.Find("DebugText/TextPlayerID").GetComponent<TMP_Text>();
            clientVersion = containerMain.Find("DebugText/TextClientVersion").GetComponent<TMP_Text>();

            playGames = containerMain.Find("PlayServices");

            musicButton = containerMain.Find("Music/ButtonToggle").GetComponent<Button>();
            sfxButton = containerMain.Find("SFX/ButtonToggle").GetComponent<Button>();
            newUIButton = containerMain.Find("NewUI/ButtonToggle").GetComponent<Button>();
            notifyFriendsButton = containerMain.Find("Notifications1/ButtonToggle").GetComponent<Button>();
            allowChallengesButton = containerMain.Find("Notifications2/ButtonToggle").GetComponent<Button>();

            // The new UI toggle row is shown only when the user state permits going back to the
            // old UI.
            containerMain.Find("NewUI").gameObject.SetActive(MainUser.Instance.GetUserState().allowRevertToOldUI);
        }

        private void InitTexts()
        {
            this.playerID.text = $"player id - {MainUser.Instance.GetUserState().userId}";
            // The "n3" format prints the number with three decimal places and culture-dependent
            // separators, so 1.5 shows as "1.500".
            this.clientVersion.text = $"client version - {Configurations.minorGameVersion.ToString("n3")}";
        }

        private void InitButtons()
        {
            this.containerMain.Find("Buttons1/ButtonRestorePurchases").GetComponent<Button>().onClick.AddListener(RestorePurchases);
            this.containerMain.Find("Buttons1/ButtonContactSupport").GetComponent<Button>().onClick.AddListener(ContactSupport);
            playGames.Find("Button").GetComponent<Button>().onClick.AddListener(OnPlayServicesClicked);

            musicButton.onClick.AddListener(ToggleMusic);
            sfxButton.onClick.AddListener(ToggleSfx);
            newUIButton.onClick.AddListener(ToggleNewUI);
            notifyFriendsButton.onClick.AddListener(ToggleNotifyFriends);
            allowChallengesButton.onClick.AddListener(ToggleAllowChallenges);
            // Setting this flag is what lets UpdateButtonsActivity paint the toggles; Awake calls
            // that method only after this point.
            initialized = true;
            
            // The ArenaButtons row is hidden whenever the popup wakes, regardless of any state.
            containerMain.Find("ArenaButtons").gameObject.SetActive(false);
        }

       
        private void UpdateButtonsActivity()
        {
            if (!initialized)
            {
                return;
            }

            Match3Engine.Data.UserState state = MainUser.Instance.GetUserState();

            // Each toggle shows On with its button's highlighted sprite and Off with its disabled
            // sprite, and writes the matching "On" or "Off" into its first TMP_Text child.
            musicButton.image.sprite = settings.music ? musicButton.spriteState.highlightedSprite : musicButton.spriteState.disabledSprite;
            musicButton.GetComponentInChildren<TMP_Text>().text = settings.music ? "On" : "Off";

            sfxButton.image.sprite = settings.sfx ? sfxButton.spriteState.highlightedSprite : sfxButton.spriteState.disabledSprite;
            sfxButton.GetComponentInChildren<TMP_Text>().text = settings.sfx ? "On" : "Off";

            newUIButton.image.sprite = state.useNewUI ? newUIButton.spriteState.highlightedSprite : newUIButton.spriteState.disabledSprite;
            newUIButton.GetComponentInChildren<TMP_Text>().text = state.useNewUI ? "On" : "Off";

            notifyFriendsButton.image.sprite = state.notifyFriendsWhenPlaying ? notifyFriendsButton.spriteState.highlightedSprite : notifyFriendsButton.spriteState.disabledSprite;
            notifyFriendsButton.GetComponentInChildren<TMP_Text>().text = state.notifyFriendsWhenPlaying ? "On" : "Off";

            allowChallengesButton.image.sprite = state.allowChallengesFromNonFriends ? allowChallengesButton.spriteState.highlightedSprite : allowChallengesButton.spriteState.disabledSprite;
            allowChallengesButton.GetComponentInChildren<TMP_Text>().text = state.allowChallengesFromNonFriends ? "On" : "Off";
        }
        
        private void ToggleMusic()
        {
            // Each toggle handler reads the current value, inverts it and passes only that one
            // argument to Set, leaving the others null.
            Set(music: !settings.music);
        }

        private void ToggleSfx()
        {
            Set(sfx: !settings.sfx);
        }

        private void ToggleNewUI()
        {
            Match3Engine.Data.UserState state = MainUser.Instance.GetUserState();
            Set(newUI: !state.useNewUI);
        }

        private void ToggleNotifyFriends()
        {
            Match3Engine.Data.UserState state = MainUser.Instance.GetUserState();
            Set(notifyFriends: !state.notifyFriendsWhenPlaying);
        }

        private void ToggleAllowChallenges()
        {
            Match3Engine.Data.UserState state = MainUser.Instance.GetUserState();
            Set(allowChallenges: !state.allowChallengesFromNonFriends);
        }

        /// <summary>
        /// A null argument means leave that setting unchanged, so one call can change any
        /// combination. Server-backed values are written into the local user state before the
        /// request is sent. The button therefore shows the new value at once, and a failed reply
        /// does not roll it back.
        /// </summary>
        private void Set(bool? sfx = null, bool? music = null, bool? newUI = null, bool? notifyFriends = null, bool? allowChallenges = null)
        {
            if (sfx != null)
            {
                settings.sfx = sfx.Value;
            }

            if (music != null)
            {
                settings.music = music.Value;
            }

            if (newUI != null)
            {
                UserState userState = MainUser.Instance.GetUserState();
                userState.useNewUI = newUI.Value;
                MetaGameServerManager.Instance.ToggleUseNewUI(newUI.Value, AfterServerResponse);
            }

            if (notifyFriends != null)
            {
                UserState userState = MainUser.Instance.GetUserState();
                userState.notifyFriendsWhenPlaying = notifyFriends.Value;
                MetaGameServerManager.Instance.ToggleAllowNotfiyFriends(notifyFriends.Value, AfterServerResponse);
            }

            if (allowChallenges != null)
            {
                UserState userState = MainUser.Instance.GetUserState();
                userState.allowChallengesFromNonFriends = allowChallenges.Value;
                MetaGameServerManager.Instance.ToggleChallengesFromNonFriend(allowChallenges.Value, AfterServerResponse);
            }

            // Runs after every call, so the local settings are saved even when only a
            // server-backed value changed.
            UpdateButtonsAndSave();
        }

        private void AfterServerResponse(MetaGameNetworkResponse response)
        {
            // Unity's overloaded != makes the this check fail once the component is destroyed,
            // which keeps a late reply from touching buttons that no longer exist; failed replies
            // also skip the refresh.
            if (this != null && response.isSuccessful && !isDestroyed)
            {
                UpdateButtonsAndSave();
            }
        }

        private void UpdateButtonsAndSave()
        {
            UpdateButtonsActivity();
            SaveSettings();
        }

        private void ContactSupport()
        {
            // Uploads a custom log with a null argument and puts the returned id into the email
            // body, linking the email to that log.
            string mailId = ErrorHandler.Instance.SendCustomLogToServer(null);

            EMailWrapper.SendEmail("mailId: " + mailId);
        }

        private void RestorePurchases()
        {
            PurchaseHandler.Instance.Restore();
        }

        private void ShowPrivacyPolicy()
        {
            Application.OpenURL("http://telnotix.com/privacy");
        }

        private void SaveSettings()
        {
            GameSettings.Set(settings, true);
        }

        private void OnPlayServicesClicked()
        {
            // The button acts only on Android; on every other platform a click does nothing.
            if (Application.platform == RuntimePlatform.Android)
            {
                if (SocialProvidersWrapper.IsSignedIn)
                {
                    // A player who is already signed in goes straight to the achievements view.
                    SocialProvidersWrapper.ShowAchievements();
                }
                else
                {
                    // Clears the login listeners before adding a new one, so repeated clicks do
                    // not stack handlers that each run on login.
                    SocialProvidersWrapper.RemoveAllLoginListeners();
                    SocialProvidersWrapper.onLogin += (result) =>
                    {
                        Debug.Log("SocialProvidersWrapper login result: " + result);
                        if (result)
                        {
                            // After a successful sign-in, removes the stored
                            // preventGPGSLoginOnStartup key; a failed sign-in leaves it untouched.
                            PlayerPrefs.DeleteKey("preventGPGSLoginOnStartup");
                        }
                    };
                    SocialProvidersWrapper.LogIn();
                }
            }
        }
    }
}
