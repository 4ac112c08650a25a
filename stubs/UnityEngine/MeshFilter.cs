// Stand-in for UnityEngine.MeshFilter: holds the mesh of an object.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		Mesh m;

		public Mesh mesh { get { return m ?? (m = new Mesh()); } set { m = value; } }
		public Mesh sharedMesh { get { return mesh; } set { m = value; } }
	}
}
