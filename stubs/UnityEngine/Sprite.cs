// Stand-in for UnityEngine.Sprite: a blank image with a size.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		public Rect rect = new Rect(0f, 0f, 100f, 100f);
		public float pixelsPerUnit = 100f;
		public Texture2D texture;
		public Vector2 pivot = new Vector2(50f, 50f);

		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
		}
	}
}
