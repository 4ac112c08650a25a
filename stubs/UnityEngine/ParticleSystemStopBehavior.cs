// Stand-in for UnityEngine.ParticleSystemStopBehavior: what stopping a particle system does.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
}
