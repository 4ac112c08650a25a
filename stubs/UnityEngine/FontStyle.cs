// Stand-in for UnityEngine.FontStyle: normal, bold, italic.
namespace UnityEngine
{
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}
