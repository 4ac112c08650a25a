// Stand-in for UnityEngine.EventSystems.PointerEventData: data of a pointer (touch/mouse) event.
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public int pointerId { get; set; }
		public bool dragging { get; set; }
	}
}
