// Stand-in for UnityEngine.Camera: a view onto the world; Camera.main is the active camera tagged MainCamera
// (a blank one is made when the scene would hold it). Screen/world mapping is orthographic around the camera.
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public float fieldOfView { get; set; } = 60f;
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public static Camera main
		{
			get
			{
				GameObject go = PlayerLoop.SceneObjects().FirstOrDefault(g => g.tag == "MainCamera" && g.activeInHierarchy && g.components.Any(c => c is Camera cam && cam.enabled));
				if (go != null)
					return go.GetComponent<Camera>();
				GameObject created = PlayerLoop.Placeholder("Main Camera");
				created.tag = "MainCamera";
				created.transform.position = new Vector3(0f, 0f, -10f);
				return created.AddComponent<Camera>();
			}
		}

		public void Render() { }

		float UnitsPerPixel { get { return orthographicSize * 2f / pixelHeight; } }
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 d = p - transform.position;
			return new Vector3(d.x / UnitsPerPixel + pixelWidth / 2f, d.y / UnitsPerPixel + pixelHeight / 2f, d.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - pixelWidth / 2f) * UnitsPerPixel, c.y + (p.y - pixelHeight / 2f) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 s = WorldToScreenPoint(p);
			return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
		}
	}
}
