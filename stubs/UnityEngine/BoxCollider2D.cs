// Stand-in for UnityEngine.BoxCollider2D: a box-shaped 2D collider.
namespace UnityEngine
{
	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
	}
}
