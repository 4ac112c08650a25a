// Stand-in for UnityEngine.UI.ContentSizeFitter: sizes a rect to its content (settings only here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }

		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }
		public void SetLayoutHorizontal() { }
		public void SetLayoutVertical() { }
	}
}
