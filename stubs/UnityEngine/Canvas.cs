// Stand-in for UnityEngine.Canvas: root of a UI tree, with sorting settings and a camera.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public bool overrideSorting { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }
		public float planeDistance { get; set; } = 100f;
		public float scaleFactor { get; set; } = 1f;
		public bool isRootCanvas { get { return rootCanvas == this; } }
		public Canvas rootCanvas { get { Canvas c = this; for (Transform t = transform.parent; t != null; t = t.parent) { Canvas p = t.gameObject.components.Find(x => x is Canvas) as Canvas; if (p != null) c = p; } return c; } }

		public static void ForceUpdateCanvases() { }
	}
}
