// Stand-in for UnityEngine.Mesh: vertex data.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		List<Vector3> verts = new List<Vector3>();

		public Vector3[] vertices { get { return verts.ToArray(); } set { verts = new List<Vector3>(value); } }
		public int vertexCount { get { return verts.Count; } }
		public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(verts); }
		public void SetVertices(List<Vector3> inVertices) { verts = new List<Vector3>(inVertices); }
		public void RecalculateBounds() { }
	}
}
