// Stand-in for UnityEngine.MeshRenderer: draws a mesh.
namespace UnityEngine
{
	public sealed class MeshRenderer : Renderer
	{
	}
}
