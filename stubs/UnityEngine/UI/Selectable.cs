// Stand-in for UnityEngine.UI.Selectable: an interactable UI element with its target graphic (on a placeholder, its
// Image, as a new Unity button has) and transition.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		Graphic target;

		public bool interactable { get; set; } = true;
		public Graphic targetGraphic
		{
			get
			{
				if (target == null)
					target = gameObject.placeholder ? gameObject.GetComponent<Image>() : gameObject.components.Find(c => c is Graphic && !c.destroyed) as Graphic;
				return target;
			}
			set { target = value; }
		}
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public SpriteState spriteState { get; set; }

		// Interactable, and no enclosing CanvasGroup blocks interaction.
		public virtual bool IsInteractable()
		{
			if (!interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (Component c in t.gameObject.components)
					if (c is CanvasGroup g && !g.interactable)
						return false;
			return true;
		}
	}
}
