// Stand-in for UnityEngine.UI.Navigation: keyboard navigation settings of a Selectable.
namespace UnityEngine.UI
{
	public struct Navigation
	{
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		public Mode mode { get; set; }
	}
}
