// Stand-in for UnityEngine.ParticleSystemCurveMode: how a MinMaxCurve gives its value.
namespace UnityEngine
{
	public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
}
