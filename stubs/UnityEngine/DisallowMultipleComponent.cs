// Stand-in for UnityEngine.DisallowMultipleComponent: one such component per object (not enforced here).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}
}
