// Stand-in for SoftMasking.SoftMask (SoftMask asset): a UI mask component; it holds the separate mask it is given
// (nothing is drawn).
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoftMasking
{
	public class SoftMask : UIBehaviour
	{
		public RectTransform separateMask { get; set; }
	}
}
