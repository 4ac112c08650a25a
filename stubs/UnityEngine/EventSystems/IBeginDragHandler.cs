// Stand-in for UnityEngine.EventSystems.IBeginDragHandler: a UI event handler interface.
namespace UnityEngine.EventSystems
{
	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}
}
