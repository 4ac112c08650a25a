// Stand-in for TMPro.TMP_FontAsset: a TextMesh Pro font.
namespace TMPro
{
	public class TMP_FontAsset : TMP_Asset
	{
	}
}
