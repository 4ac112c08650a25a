// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup: a row or column layout's spacing.
namespace UnityEngine.UI
{
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}
}
