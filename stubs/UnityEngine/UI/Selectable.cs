// Stand-in for UnityEngine.UI.Selectable: an interactable UI element with its target graphic and transition.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		Graphic target;
		bool isInteractable = true;

		public bool interactable
		{
			get { return isInteractable; }
			set { isInteractable = value; }
		}
		public Graphic targetGraphic
		{
			get
			{
				if (target == null)
					target = gameObject.components.Find(c => c is Graphic && !c.destroyed) as Graphic;
				return target;
			}
			set { target = value; }
		}
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public SpriteState spriteState { get; set; }
		public Navigation navigation { get; set; }
		public Animator animator { get { return GetComponent<Animator>(); } }

		public virtual bool IsInteractable()
		{
			if (!isInteractable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (Component c in t.gameObject.components)
					if (c is CanvasGroup g && !g.interactable)
						return false;
			return true;
		}
		public virtual void Select() { EventSystem.current?.SetSelectedGameObject(gameObject); }
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
	}
}
