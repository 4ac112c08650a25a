// Stand-in for UnityEngine.Texture: an image with a size.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int w, h;

		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
	}
}
