// Stand-in for DarkTonic.MasterAudio.PlaylistController (Master Audio asset): the music player; it holds the
// playlist started and its volume (no audio device).
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		public float PlaylistVolume { get; set; } = 1f;
		public MasterAudio.Playlist CurrentPlaylist { get; private set; }

		internal void StartPlaylist(string playlistName)
		{
			CurrentPlaylist = new MasterAudio.Playlist { playlistName = playlistName };
			Debug.Log("MasterAudio: playlist " + playlistName);
		}

		public void StopPlaylist(bool onlyFadeOut = false)
		{
			CurrentPlaylist = null;
		}
	}
}
