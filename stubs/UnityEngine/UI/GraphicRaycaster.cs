// Stand-in for UnityEngine.UI.GraphicRaycaster: finds Graphics under the pointer (no pointer here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : UIBehaviour
	{
		public bool ignoreReversedGraphics { get; set; } = true;
	}
}
