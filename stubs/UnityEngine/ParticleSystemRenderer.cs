// Stand-in for UnityEngine.ParticleSystemRenderer: draws a particle system.
namespace UnityEngine
{
	public sealed class ParticleSystemRenderer : Renderer
	{
		public Material trailMaterial { get; set; }
		public float sortingFudge { get; set; }
	}
}
