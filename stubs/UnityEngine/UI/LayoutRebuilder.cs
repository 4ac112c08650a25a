// Stand-in for UnityEngine.UI.LayoutRebuilder: layout is not computed here, so rebuilds do nothing.
namespace UnityEngine.UI
{
	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}
