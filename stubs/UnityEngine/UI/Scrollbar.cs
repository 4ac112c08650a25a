// Stand-in for UnityEngine.UI.Scrollbar: a scroll handle with a value.
namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		public float value { get; set; }
		public float size { get; set; } = 0.2f;
	}
}
