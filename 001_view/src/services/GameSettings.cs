/*
 * Keeps one copy of the player's settings as JSON in PlayerPrefs and loads it the first time the
 * class is used. Callers get a copy with Get, edit it, then pass it to Set, which pushes sound and
 * music changes to SoundsManager and saves.
 */
using UnityEngine;
using audio;

namespace services
{
	[System.Serializable]
	public class GameSettings
	{
		private const string SETTINGS_KEY = "SettingKey";

		private static GameSettings Instance;

		public bool vibrate;
		public bool sfx = true;
		public bool music = true;

		public bool allowNotifyFriends = true;
		public bool allowChallengesFromNonFriends = true;

		private GameSettings() { }

		private GameSettings(GameSettings settings)
		{
			sfx = settings.sfx;
			music = settings.music;
			vibrate = settings.vibrate;

			allowNotifyFriends = settings.allowNotifyFriends;
			allowChallengesFromNonFriends = settings.allowChallengesFromNonFriends;
		}

		static GameSettings()
		{
			if (!PlayerPrefs.HasKey(SETTINGS_KEY))
			{
				// With no saved entry, the defaults (vibrate off, the rest on) are saved first, so
				// the load below always finds JSON.
				Instance = new GameSettings ();
				SaveSettings ();
			}
            Instance = JsonUtility.FromJson<GameSettings> (PlayerPrefs.GetString (GameSettings.SETTINGS_KEY));
            // Forcing the update applies the loaded sound and music flags at startup, even though
            // they equal the instance.
            Set (Instance, true);
		}
            
		public static GameSettings Get()
		{
			// Callers get a copy, so their edits change nothing until they pass it to Set.
			return new GameSettings(Instance);
		}
		
		public static void Set(GameSettings settings, bool forceUpdate = false)
		{
			// Without forceUpdate, each flag is pushed only when it differs from the stored value.
			if (forceUpdate || Instance.sfx != settings.sfx) 
			{
				SoundsManager.ToggleSfx (settings.sfx);
			}

			if (forceUpdate || Instance.music != settings.music) 
			{
				SoundsManager.ToggleMusic (settings.music);
			}

			// Stores a copy, so later edits to the caller's object are not saved.
			Instance = new GameSettings(settings);
			SaveSettings();
		}

		private static void SaveSettings()
		{
			PlayerPrefs.SetString(SETTINGS_KEY, JsonUtility.ToJson(Instance));
		}
	}
}
