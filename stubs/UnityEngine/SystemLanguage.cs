// Stand-in for UnityEngine.SystemLanguage: the device language.
namespace UnityEngine
{
	public enum SystemLanguage { English = 10, French = 14, German = 15, Spanish = 34, Unknown = 42 }
}
