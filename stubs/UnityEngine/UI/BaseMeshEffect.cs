// Stand-in for UnityEngine.UI.BaseMeshEffect: base of effects that modify a Graphic's mesh.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class BaseMeshEffect : UIBehaviour
	{
	}
}
