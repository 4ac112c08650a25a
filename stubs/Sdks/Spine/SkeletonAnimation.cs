// Stand-in for Spine.Unity.SkeletonAnimation (spine-unity): a skeleton with an AnimationState that its Update
// advances by the frame's time (times timeScale).
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : SkeletonRenderer
	{
		public AnimationState state = new AnimationState();
		public float timeScale = 1f;
		public bool loop;

		string animationName;

		public AnimationState AnimationState { get { return state; } }

		public string AnimationName
		{
			get
			{
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
			set
			{
				animationName = value;
				if (string.IsNullOrEmpty(value))
					state.ClearTracks();
				else
					state.SetAnimation(0, value, loop);
			}
		}

		public override void Initialize(bool overwrite)
		{
			base.Initialize(overwrite);
			if (overwrite)
			{
				state = new AnimationState();
				if (!string.IsNullOrEmpty(animationName))
					state.SetAnimation(0, animationName, loop);
			}
		}

		void Update()
		{
			state.Update(Time.deltaTime * timeScale);
		}
	}
}
