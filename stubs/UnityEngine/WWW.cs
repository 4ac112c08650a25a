// Stand-in for UnityEngine.WWW: only its URL escaping is used.
using System;

namespace UnityEngine
{
	public sealed class WWW : CustomYieldInstruction
	{
		public override bool keepWaiting { get { return false; } }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace("+", " ")); }
	}
}
