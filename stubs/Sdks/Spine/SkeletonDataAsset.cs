// Stand-in for Spine.Unity.SkeletonDataAsset (spine-unity): the asset a skeleton is built from (no data shipped).
using Spine;

namespace Spine.Unity
{
	public class SkeletonDataAsset
	{
		readonly SkeletonData skeletonData = new SkeletonData();

		public SkeletonData GetSkeletonData(bool quiet)
		{
			return skeletonData;
		}
	}
}
