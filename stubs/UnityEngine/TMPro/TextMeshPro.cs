// Stand-in for TMPro.TextMeshPro: TextMesh Pro text in the world, sorted like a renderer.
namespace TMPro
{
	public class TextMeshPro : TMP_Text
	{
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
	}
}
