// Stand-in for UnityEngine.SerializeField: marks a non-public field as set in the Inspector.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
