// Stand-in for UnityEngine.UI.ToggleGroup: keeps at most one of its toggles on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ToggleGroup : UIBehaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		internal int ActiveCount() { return toggles.Count(t => t.isOn); }
		internal void NotifyToggleOn(Toggle toggle)
		{
			bool allow = allowSwitchOff;
			allowSwitchOff = true;
			foreach (Toggle t in toggles.ToArray())
				if (t != toggle && t.isOn)
					t.isOn = false;
			allowSwitchOff = allow;
		}
		public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
		public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn); }
		public void SetAllTogglesOff() { foreach (Toggle t in toggles.ToArray()) t.SetIsOnWithoutNotify(false); }
		public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
		public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }
	}
}
