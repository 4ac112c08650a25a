// Stand-in for UnityEngine.EventSystems.IDragHandler: a UI event handler interface.
namespace UnityEngine.EventSystems
{
	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}
}
