// Stand-in for UnityEngine.UI.Slider: a value between min and max; changes fire onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		SliderEvent changed = new SliderEvent();
		float current;

		public SliderEvent onValueChanged { get { return changed; } set { changed = value; } }
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public bool wholeNumbers { get; set; }
		public RectTransform fillRect { get; set; }
		public RectTransform handleRect { get; set; }
		public float normalizedValue
		{
			get { return Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value); }
			set { this.value = Mathf.Lerp(minValue, maxValue, value); }
		}
		public float value { get { return current; } set { Set(value, true); } }

		public void SetValueWithoutNotify(float input) { Set(input, false); }

		void Set(float input, bool notify)
		{
			float v = Mathf.Clamp(input, minValue, maxValue);
			if (wholeNumbers)
				v = Mathf.Round(v);
			if (v == current)
				return;
			current = v;
			if (notify)
				changed.Invoke(v);
		}
	}
}
