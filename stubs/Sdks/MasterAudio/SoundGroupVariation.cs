// Stand-in for DarkTonic.MasterAudio.SoundGroupVariation (Master Audio asset): one voice of a sound group (a child
// object named after the sound). There is no audio device and no clip: a sound "plays" for MasterAudio.NominalSoundLength
// seconds of game time after its delay, then finishes. SoundFinished fires when it finishes or is stopped, and its
// handlers are then cleared.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class SoundGroupVariation : MonoBehaviour
	{
		public delegate void SoundFinishedEventHandler();

		public event SoundFinishedEventHandler SoundFinished;

		float delayLeft;
		float timeLeft;

		public bool IsPlaying { get; private set; }

		internal void Play(float delay)
		{
			IsPlaying = true;
			delayLeft = delay;
			timeLeft = MasterAudio.NominalSoundLength;
		}

		internal void Stop()
		{
			if (!IsPlaying)
				return;
			IsPlaying = false;
			SoundFinishedEventHandler finished = SoundFinished;
			SoundFinished = null;
			if (finished != null)
				finished();
		}

		void Update()
		{
			if (!IsPlaying)
				return;
			if (delayLeft > 0f)
			{
				delayLeft -= Time.deltaTime;
				return;
			}
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0f)
				Stop();
		}
	}
}
