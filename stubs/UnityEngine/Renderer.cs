// Stand-in for UnityEngine.Renderer: draws an object; holds sorting, material and visibility settings.
namespace UnityEngine
{
	public class Renderer : Component
	{
		internal Material sharedMat;
		bool isEnabled = true;

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public bool isVisible { get { return isEnabled && gameObject.activeInHierarchy; } }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Material sharedMaterial { get { return sharedMat; } set { sharedMat = value; } }
		public Material material
		{
			get
			{
				if (sharedMat == null)
					sharedMat = new Material((Shader)null) { name = "Default-Material" };
				return sharedMat;
			}
			set { sharedMat = value; }
		}
		public Material[] materials { get { return new[] { material }; } set { sharedMat = value.Length > 0 ? value[0] : null; } }
		public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
	}
}
