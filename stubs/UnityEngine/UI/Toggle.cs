// Stand-in for UnityEngine.UI.Toggle: an on/off switch; changing isOn fires onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		ToggleEvent changed = new ToggleEvent();
		bool on;

		public ToggleEvent onValueChanged { get { return changed; } set { changed = value; } }
		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value)
					return;
				on = value;
				changed.Invoke(on);
			}
		}
	}
}
