// Stand-in for DarkTonic.MasterAudio.PlaySoundResult (Master Audio asset): what a PlaySound call did.
namespace DarkTonic.MasterAudio
{
	public class PlaySoundResult
	{
		public bool SoundPlayed { get; internal set; }
		public bool SoundScheduled { get; internal set; }
		public SoundGroupVariation ActingVariation { get; internal set; }
	}
}
