// Stand-in for UnityEngine.Rigidbody2D: a 2D physics body (its values are held; no physics runs).
namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		public RigidbodyType2D bodyType { get; set; }
		public float angularVelocity { get; set; }
		public Vector2 velocity { get; set; }
		public float gravityScale { get; set; } = 1f;
		public bool isKinematic { get { return bodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
		public bool simulated { get; set; } = true;
		public void AddForce(Vector2 force) { }
		public void AddTorque(float torque) { }
	}
}
