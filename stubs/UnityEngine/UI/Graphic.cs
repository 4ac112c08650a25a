// Stand-in for UnityEngine.UI.Graphic: a UI element that draws with a colour and material.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		internal Color graphicColor = Color.white;
		internal Material graphicMaterial;

		public virtual Color color { get { return graphicColor; } set { graphicColor = value; } }
		public virtual bool raycastTarget { get; set; } = true;
		public virtual Material material { get { return graphicMaterial ?? defaultMaterial; } set { graphicMaterial = value; } }
		public virtual Material materialForRendering { get { return material; } }
		public virtual Material defaultMaterial { get { return defaultUI ?? (defaultUI = new Material((Shader)null) { name = "Default UI Material" }); } }
		static Material defaultUI;
		public virtual Texture mainTexture { get { return null; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }
		public int depth { get { return transform.GetSiblingIndex(); } }

		public virtual void SetNativeSize() { }
		public virtual void SetAllDirty() { }
		public virtual void SetLayoutDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Color c = color; c.a = alpha; color = c; }
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { color = targetColor; }
	}
}
