// Stand-in for UnityEngine.TextureFormat: pixel formats of a Texture2D.
namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
}
