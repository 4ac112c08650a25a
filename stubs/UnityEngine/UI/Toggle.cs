// Stand-in for UnityEngine.UI.Toggle: an on/off switch; changing isOn fires onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		public enum ToggleTransition { None, Fade }

		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		ToggleEvent changed = new ToggleEvent();
		bool on;
		ToggleGroup toggleGroup;

		public ToggleEvent onValueChanged { get { return changed; } set { changed = value; } }
		public Graphic graphic { get; set; }
		public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
		public ToggleGroup group
		{
			get { return toggleGroup; }
			set
			{
				toggleGroup?.toggles.Remove(this);
				toggleGroup = value;
				toggleGroup?.toggles.Add(this);
				if (on)
					toggleGroup?.NotifyToggleOn(this);
			}
		}
		public bool isOn { get { return on; } set { Set(value, true); } }

		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

		void Set(bool value, bool notify)
		{
			if (on == value)
				return;
			if (!value && toggleGroup != null && !toggleGroup.allowSwitchOff && toggleGroup.ActiveCount() == 1)
				return;
			on = value;
			if (value)
				toggleGroup?.NotifyToggleOn(this);
			if (graphic != null)
				graphic.CrossFadeAlpha(on ? 1f : 0f, 0f, true);
			if (notify)
				changed.Invoke(on);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				isOn = !isOn;
		}
	}
}
