// Stand-in for DarkTonic.MasterAudio.MusicSetting (Master Audio asset): one song of a playlist.
namespace DarkTonic.MasterAudio
{
	public class MusicSetting
	{
		public float volume = 1f;
	}
}
