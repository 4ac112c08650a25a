// Stand-in for UnityEngine.UI.RectMask2D: clips children to its rectangle.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class RectMask2D : UIBehaviour
	{
		public Vector4 padding { get; set; }
	}
}
