// Stand-in for UnityEngine.UI.Text: a legacy UI label holding its text.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
	}
}
