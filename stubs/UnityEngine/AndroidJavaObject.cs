// Stand-in for UnityEngine.AndroidJavaObject: a Java object handle; there is no JVM here, so calls return defaults.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		public T Call<T>(string methodName, params object[] args) { return default; }
		public void Call(string methodName, params object[] args) { }
		public T Get<T>(string fieldName) { return default; }
		public T GetStatic<T>(string fieldName) { return default; }
		public T CallStatic<T>(string methodName, params object[] args) { return default; }
		public void CallStatic(string methodName, params object[] args) { }
		public void Dispose() { }
	}
}
