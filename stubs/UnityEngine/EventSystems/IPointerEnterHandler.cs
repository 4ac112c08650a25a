// Stand-in for UnityEngine.EventSystems.IPointerEnterHandler: a UI event handler interface.
namespace UnityEngine.EventSystems
{
	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}
}
