// Stand-in for UnityEngine.EventSystems.BaseEventData: data of a UI event.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }

		public bool used { get; private set; }
		public GameObject selectedObject { get; set; }
		public void Use() { used = true; }
	}
}
