// Stand-in for UnityEngine.Events.UnityEventCallState: when a persistent listener runs.
namespace UnityEngine.Events
{
	public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }
}
