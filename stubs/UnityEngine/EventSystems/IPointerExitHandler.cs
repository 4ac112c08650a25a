// Stand-in for UnityEngine.EventSystems.IPointerExitHandler: a UI event handler interface.
namespace UnityEngine.EventSystems
{
	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}
}
