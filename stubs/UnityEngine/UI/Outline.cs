// Stand-in for UnityEngine.UI.Outline: an outline around a Graphic.
namespace UnityEngine.UI
{
	public class Outline : Shadow
	{
	}
}
