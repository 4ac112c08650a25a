// Stand-in for UnityEngine.UI.Graphic: a UI element that draws with a colour and material.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		static Material defaultUI;
		Material graphicMaterial;

		public virtual Color color { get; set; } = Color.white;
		public virtual bool raycastTarget { get; set; } = true;
		public virtual Material material
		{
			get { return graphicMaterial ?? defaultUI ?? (defaultUI = new Material((Shader)null) { name = "Default UI Material" }); }
			set { graphicMaterial = value; }
		}
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public virtual void SetNativeSize() { }
	}
}
