// Stand-in for Spine.Skeleton (spine-csharp runtime): holds its skin and tint colour.
namespace Spine
{
	public class Skeleton
	{
		public float R = 1f, G = 1f, B = 1f, A = 1f;

		public string Skin { get; private set; }

		public void SetSkin(string skinName)
		{
			Skin = skinName;
		}

		public void SetToSetupPose()
		{
		}
	}
}
