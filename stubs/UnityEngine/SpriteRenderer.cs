// Stand-in for UnityEngine.SpriteRenderer: draws a sprite with a colour.
namespace UnityEngine
{
	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public Vector2 size { get; set; } = Vector2.one;
		public SpriteMaskInteraction maskInteraction { get; set; }
	}
}
