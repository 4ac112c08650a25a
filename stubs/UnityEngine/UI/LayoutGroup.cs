// Stand-in for UnityEngine.UI.LayoutGroup: lays out its children (here: only holds its settings).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}
}
