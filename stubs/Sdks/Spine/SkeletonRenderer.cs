// Stand-in for Spine.Unity.SkeletonRenderer (spine-unity): the component holding a skeleton (nothing is drawn).
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();
		public Skeleton skeleton = new Skeleton();

		public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
		public Skeleton Skeleton { get { return skeleton; } }

		public virtual void Initialize(bool overwrite)
		{
			if (overwrite)
				skeleton = new Skeleton();
		}
	}
}
