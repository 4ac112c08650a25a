// Placeholder for UnityEngine.U2D (the namespace is only named in a `using` line; this type makes it
// importable). No member of it is used.
namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object
	{
	}
}
