// Stand-in for UnityEngine.EventSystems.BaseEventData: data of a UI event.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public bool used { get; private set; }
		public void Use() { used = true; }
	}
}
