// Stand-in for UnityEngine.EventSystems.IPointerUpHandler: a UI event handler interface.
namespace UnityEngine.EventSystems
{
	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}
}
