// Stand-in for UnityEngine.Collider2D: a 2D physics shape (no physics runs here).
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
	}
}
