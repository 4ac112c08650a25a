// Stand-in for UnityEngine.Canvas: root of a UI tree, with sorting settings and a camera. A root canvas given a
// camera is shown on that camera's screen (Unity's Screen Space - Camera): its transform is set so that one canvas
// unit is one screen pixel, centred on the camera.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		Camera screenCamera;
		public Camera worldCamera
		{
			get { return screenCamera; }
			set
			{
				screenCamera = value;
				if (value != null && isRootCanvas)
				{
					transform.localScale = Vector3.one * (value.orthographicSize * 2f / value.pixelHeight);
					transform.position = value.transform.position + new Vector3(0f, 0f, planeDistance);
				}
			}
		}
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
