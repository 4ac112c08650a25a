// Stand-in for Fabric.Crashlytics.Crashlytics (Fabric/Crashlytics Unity SDK): crash reports go to the log.
using UnityEngine;

namespace Fabric.Crashlytics
{
	public class Crashlytics
	{
		public static void RecordCustomException(string name, string reason, string stackTraceString)
		{
			Debug.Log("Crashlytics: custom exception " + name + ": " + reason + "\n" + stackTraceString);
		}
	}
}
