// Stand-in for DarkTonic.MasterAudio.MasterAudio (Master Audio asset): plays, stops and reports the sounds asked for,
// with no audio device. A hidden "MasterAudio" object holds one child per sound group with its playing variations
// (see SoundGroupVariation) and the playlist controller. Sounds are not assigned to buses here, so a bus holds every sound.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		internal const float NominalSoundLength = 1f;

		static MasterAudio instance;
		static PlaylistController playlistController;
		static readonly Dictionary<string, GameObject> groups = new Dictionary<string, GameObject>();

		public static float PlaylistMasterVolume { get; set; } = 1f;
		public static bool IsMuted { get; private set; }

		public static PlaylistController OnlyPlaylistController
		{
			get
			{
				CheckInstance();
				return playlistController;
			}
		}

		static void CheckInstance()
		{
			if (instance != null)
				return;
			groups.Clear();
			var go = new GameObject("MasterAudio");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<MasterAudio>();
			playlistController = go.AddComponent<PlaylistController>();
		}

		static IEnumerable<SoundGroupVariation> Variations(string soundGroupName)
		{
			CheckInstance();
			GameObject group;
			return groups.TryGetValue(soundGroupName, out group) ? group.GetComponents<SoundGroupVariation>() : Enumerable.Empty<SoundGroupVariation>();
		}

		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f,
			string variationName = null, double? timeToSchedulePlay = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
		{
			SoundGroupVariation variation = Variations(sType).FirstOrDefault(v => !v.IsPlaying);
			if (variation == null)
			{
				GameObject group;
				if (!groups.TryGetValue(sType, out group))
				{
					group = groups[sType] = new GameObject(sType);
					group.transform.SetParent(instance.transform);
				}
				variation = group.AddComponent<SoundGroupVariation>();
			}
			variation.Play(delaySoundTime);
			return new PlaySoundResult { SoundPlayed = delaySoundTime <= 0f, SoundScheduled = delaySoundTime > 0f, ActingVariation = variation };
		}

		public static bool IsSoundGroupPlaying(string sType)
		{
			return Variations(sType).Any(v => v.IsPlaying);
		}

		public static List<SoundGroupVariation> GetAllPlayingVariations()
		{
			CheckInstance();
			return instance.GetComponentsInChildren<SoundGroupVariation>().Where(v => v.IsPlaying).ToList();
		}

		public static void StopAllOfSound(string sType)
		{
			foreach (SoundGroupVariation variation in Variations(sType).ToList())
				variation.Stop();
		}

		public static void StopBus(string busName)
		{
			foreach (SoundGroupVariation variation in GetAllPlayingVariations())
				variation.Stop();
		}

		public static void FadeBusToVolume(string busName, float newVolume, float fadeTime, Action completionCallback = null,
			bool willStopAfterFade = false, bool willResetVolumeAfterFade = false)
		{
			if (willStopAfterFade)
				StopBus(busName);
			if (completionCallback != null)
				completionCallback();
		}

		public static void StartPlaylist(string playlistName)
		{
			OnlyPlaylistController.StartPlaylist(playlistName);
		}

		public static void FadePlaylistToVolume(float targetVolume, float fadeTime)
		{
			OnlyPlaylistController.PlaylistVolume = targetVolume;
		}

		public static void FadeAllPlaylistsToVolume(float targetVolume, float fadeTime)
		{
			OnlyPlaylistController.PlaylistVolume = targetVolume;
		}

		public static void MuteEverything()
		{
			IsMuted = true;
		}

		public static void UnmuteEverything()
		{
			IsMuted = false;
		}

		public class Playlist
		{
			public string playlistName;
			public List<MusicSetting> MusicSettings = new List<MusicSetting>();
		}
	}
}
