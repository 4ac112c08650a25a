// Stand-in for UnityEngine.EventSystems.IPointerDownHandler: a UI event handler interface.
namespace UnityEngine.EventSystems
{
	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}
}
