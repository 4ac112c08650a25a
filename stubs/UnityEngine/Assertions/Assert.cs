// Stand-in for UnityEngine.Assertions.Assert: runtime assertions that log on failure
// (the namespace is only named in `using` lines; a type makes it importable).
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition) { if (!condition) Debug.LogAssertion("Assertion failed"); }
		public static void IsTrue(bool condition, string message) { if (!condition) Debug.LogAssertion(message); }
		public static void IsNotNull(object value) { if (value == null) Debug.LogAssertion("Value was null"); }
	}
}
