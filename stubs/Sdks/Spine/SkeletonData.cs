// Stand-in for Spine.SkeletonData (spine-csharp runtime): the skeleton's animations. No skeleton data is shipped,
// so it knows no animation.
namespace Spine
{
	public class SkeletonData
	{
		public Animation FindAnimation(string animationName)
		{
			return null;
		}
	}
}
