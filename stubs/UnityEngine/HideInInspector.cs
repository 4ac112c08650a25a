// Stand-in for UnityEngine.HideInInspector: hides a serialized field in the Inspector.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}
}
