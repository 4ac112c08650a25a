// Stand-in for UnityEngine.AndroidJavaClass: a Java class handle (no JVM here).
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
