// Stand-in for UnityEngine.EventSystems.IPointerClickHandler: a UI event handler interface.
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
