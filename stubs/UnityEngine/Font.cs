// Stand-in for UnityEngine.Font: a font asset.
namespace UnityEngine
{
	public class Font : Object
	{
	}
}
