// Stand-in for UnityEngine.EventSystems.EventSystem: the UI input hub (no input devices here).
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		public GameObject currentSelectedGameObject { get; private set; }
		public bool alreadySelecting { get { return false; } }
		public int pixelDragThreshold { get; set; } = 10;

		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }

		protected override void OnEnable() { current = this; }
	}
}
