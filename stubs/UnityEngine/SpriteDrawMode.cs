// Stand-in for UnityEngine.SpriteDrawMode: how a SpriteRenderer scales its sprite.
namespace UnityEngine
{
	public enum SpriteDrawMode { Simple, Sliced, Tiled }
}
