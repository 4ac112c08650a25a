// Stand-in for UnityEngine.Rendering.ShadowCastingMode (the namespace is only named in a `using` line;
// this small type makes it importable).
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
