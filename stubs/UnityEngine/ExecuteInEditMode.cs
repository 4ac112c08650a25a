// Stand-in for UnityEngine.ExecuteInEditMode: lets a script run in the editor (no editor here).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
