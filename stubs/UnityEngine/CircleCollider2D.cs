// Stand-in for UnityEngine.CircleCollider2D: a circle-shaped 2D collider.
namespace UnityEngine
{
	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
	}
}
