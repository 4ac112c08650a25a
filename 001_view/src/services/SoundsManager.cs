/*
 * Static wrapper over MasterAudio that applies the saved sound settings, plays sound effects,
 * switches music playlists with fades and lowers the music under musical cues. Static fields hold
 * the last requested track and the variation whose finish restores the music volume. PlaySound
 * lowers the playlist to 0.05 for most musical cues. For three of them it hooks OnCueFinished,
 * which fades the playlist back to 0.4. PlayMatchStartSequence starts the gameplay playlist silent
 * and brings it in only after the start cue ends, or right away when music is off.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using audio;

namespace services
{
    public class SoundsManager
    {
        const string SFX_BUS_NAME = "SFX";
        const string VO_BUS_NAME = "VO";

        const float FADE_TIME = 0.5f;
        const float MUSIC_FADE_TIME = 0.5f;
        const float SFX_VOLUME = .9f;
        const float PLAYLIST_VOLUME = .4f;
        /// <summary>
        /// Playlist volume while a musical cue plays; OnCueFinished raises it back to
        /// PLAYLIST_VOLUME.
        /// </summary>
        const float PLAYLIST_QUITE_VOLUME = 0.05f;
        const float MUSICAL_CUE_DURATION = 3f;

        /// <summary>
        /// Set by PlayMusic and by the start-sequence finish handler; PlayMusic ignores a request
        /// for the track stored here.
        /// </summary>
        static Music currentMusicPlaying = Music.MUSIC_NULL;

        /// <summary>
        /// Holds the variation that has a finish handler attached; each tracked cue overwrites it,
        /// so OnCueFinished unsubscribes from whichever variation is stored at that moment.
        /// </summary>
        static SoundGroupVariation playingSound;
        static bool isPlayedStartSequence = false;

        public static void Init()
        {
            ToggleMusic(GameSettings.Get().music);
            ToggleSfx(GameSettings.Get().sfx);
        }

        public static void ToggleSfx(bool on)
        {
            // The SFX and VO buses share one toggle and fade to full or silent over FADE_TIME.
            MasterAudio.FadeBusToVolume(SFX_BUS_NAME, on ? 1f : 0f, FADE_TIME);
            MasterAudio.FadeBusToVolume(VO_BUS_NAME, on ? 1f : 0f, FADE_TIME);
        }

        public static void ToggleMusic(bool on)
        {
            if (on)
            {
                MasterAudio.PlaylistMasterVolume = 1;
            }
            else
            {
                MasterAudio.PlaylistMasterVolume = 0;
            }

            // After the master volume changes, each song in the loaded playlist is reset to full
            // volume.
            UpdateCurrentMusicSettings();
        }

        public static PlaySoundResult PlaySound(SFX soundName, float delay = 0, float volume = SFX_VOLUME, float? pitch = null)
        {
            string nameString = soundName.GetString();
            PlaySoundResult result = MasterAudio.PlaySound(nameString, volume, pitch, delay);

            // Starting the positive crowd sound stops any short crowd cheer, so the two never
            // overlap.
            if (soundName == SFX.SFX_POSITIVE_CROWD)
            {
                MasterAudio.StopAllOfSound(SFX.SFX_SHORT_CROWD_CHEER.GetString());
            }
            // The match-start cue is left out so its own sequence handles the music. Other cues
            // fade the playlist down within 0.1 s, and only level-up, tournament-win and
            // disco-stinger restore it when they finish.
            if (soundName.IsMusicalCue() && soundName != SFX.CUE_MATCH_START_SEQUENCE)
            {
                MasterAudio.FadePlaylistToVolume(PLAYLIST_QUITE_VOLUME, 0.1f);
                if (soundName == SFX.CUE_LEVEL_UP_SEQUENCE || soundName == SFX.CUE_TOURNAMENT_WIN || soundName == SFX.SFX_DISCO_STINGER)
                {
                    playingSound = result.ActingVariation;
                    playingSound.SoundFinished += OnCueFinished;
                }
            }

            return result;
        }
        
        public static void PlayMatchStartSequence()
        {
            var fadeDelay = 0.1f;
            
            Debug.Log("PlayMatchStartSequence starting game music at volume 0");
            MasterAudio.StartPlaylist(Music.MUSIC_GAMEPLAY.GetString());
            // The playlist starts at volume 0 so the start cue is heard alone.
            MasterAudio.OnlyPlaylistController.PlaylistVolume = 0;
                
            if (GameSettings.Get().music)
            {
                // The cue plays at PLAYLIST_VOLUME instead of the SFX default, and PlaySound does
                // not duck music for it.
                playingSound = PlaySound(SFX.CUE_MATCH_START_SEQUENCE, 0, PLAYLIST_VOLUME).ActingVariation;
                playingSound.SoundFinished += () =>
                {
                    Debug.Log("PlayMatchStartSequence CUE_MATCH_START_SEQUENCE SoundFinished");
                    currentMusicPlaying = Music.MUSIC_GAMEPLAY;
                    // When the cue ends, the gameplay playlist is stopped and started again, then
                    // brought up to PLAYLIST_VOLUME.
                    MasterAudio.OnlyPlaylistController.StopPlaylist(false);
                    MasterAudio.StartPlaylist(Music.MUSIC_GAMEPLAY.GetString());
                    MasterAudio.OnlyPlaylistController.PlaylistVolume = PLAYLIST_VOLUME;
                    UpdateCurrentMusicSettings();
                };
            }
            else
            {
                MasterAudio.OnlyPlaylistController.PlaylistVolume = PLAYLIST_VOLUME;
            }

            isPlayedStartSequence = true;
            UpdateCurrentMusicSettings();
        }

        public static void PreinstantiateMusic(Music music)
        {
            
        }

        public static void MuteEverything()
        {
            MasterAudio.MuteEverything();
        }

        public static void UnmuteEverything()
        {
            MasterAudio.UnmuteEverything();
        }

        public static void PlayMusic(Music trackName, float delay = 0.0f, float fadeTime = MUSIC_FADE_TIME)
        {
            Debug.Log("Playing music " + trackName + " " + currentMusicPlaying);
            // A request for the current track is ignored; MUSIC_NULL only fades every playlist
            // out.
            if (trackName != currentMusicPlaying)
            {
                MasterAudio.FadeAllPlaylistsToVolume(0, MUSIC_FADE_TIME);

                if (trackName != Music.MUSIC_NULL)
                {
                    // The new playlist starts after the delay plus the fade-out, then fades in
                    // over fadeTime; for example, delay 1 starts it at 1.5 s and it reaches 0.4 at
                    // 2.0 s.
                    DOVirtual.DelayedCall(delay + MUSIC_FADE_TIME, () =>
                    {
                        Debug.Log(" fading in " + trackName.GetString());
                        MasterAudio.StartPlaylist(trackName.GetString());
                        MasterAudio.FadePlaylistToVolume(PLAYLIST_VOLUME, fadeTime);

                        UpdateCurrentMusicSettings();
                    });
                }

                // Updated at once rather than in the delayed call, so a repeat request during the
                // fade is ignored.
                currentMusicPlaying = trackName;
            }
        }

        public static Music GetMusicPlaying()
        {
            return currentMusicPlaying;
        }
        
        public static void StopSound(SFX soundToStop)
        {
            MasterAudio.StopAllOfSound(soundToStop.GetString());
        }

        public static void StopSFXBus()
        {
            MasterAudio.StopBus(SFX_BUS_NAME);
        }

        public static void OnCueFinished()
        {
            MasterAudio.FadePlaylistToVolume(PLAYLIST_VOLUME, MUSIC_FADE_TIME);
            playingSound.SoundFinished -= OnCueFinished;
        }
        
        public static void PlaySoundIfNotPlaying(SFX soundName)
        {
            string nameString = soundName.GetString();
            
            bool isPlaying = false;
            
            foreach (var playingSoundVariation in MasterAudio.GetAllPlayingVariations())
            {
                // Matches on the variation object's name and stops at the first hit.
                if (playingSoundVariation.name == nameString)
                {
                    isPlaying = true;
                    break;
                }
            }

            if (!isPlaying)
            {
                PlaySound(soundName, 0, SFX_VOLUME);
            }
        }

        private static void UpdateCurrentMusicSettings()
        {
            // Returns early when no playlist is loaded.
            if (MasterAudio.OnlyPlaylistController.CurrentPlaylist == null)
            {
                return;
            }

            for (int i = 0; i < MasterAudio.OnlyPlaylistController.CurrentPlaylist.MusicSettings.Count; i++)
            {
                var musicSetting = MasterAudio.OnlyPlaylistController.CurrentPlaylist.MusicSettings[i];
                // Each song's own volume is set to full, so only the playlist and master volumes
                // change loudness.
                musicSetting.volume = 1f;
            }
        }
    }
}
