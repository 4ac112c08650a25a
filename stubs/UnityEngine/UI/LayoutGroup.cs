// Stand-in for UnityEngine.UI.LayoutGroup: lays out its children (here: only holds its settings).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		RectOffset pad = new RectOffset();

		public RectOffset padding { get { return pad; } set { pad = value; } }
		public TextAnchor childAlignment { get; set; }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
	}
}
