// Stand-in for TMPro.TMP_TextInfo: counts of a laid-out text.
namespace TMPro
{
	public class TMP_TextInfo
	{
		public int characterCount;
		public int lineCount;
		public int pageCount = 1;
	}
}
