// Placeholder for UnityEngine.Networking (the namespace is only named in a `using` line; this type makes
// it importable). No member of it is used.
namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
	}
}
