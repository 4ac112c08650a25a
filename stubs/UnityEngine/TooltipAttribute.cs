// Stand-in for UnityEngine.TooltipAttribute: an Inspector tooltip for a field.
namespace UnityEngine
{
	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;

		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}
}
