// Stand-in for UnityEngine.UI.InputField: a legacy text entry holding its text, with its value changed and end of
// edit events (the host types into it).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		SubmitEvent endEdit = new SubmitEvent();
		OnChangeEvent valueChanged = new OnChangeEvent();

		public SubmitEvent onEndEdit { get { return endEdit; } set { endEdit = value; } }
		public OnChangeEvent onValueChanged { get { return valueChanged; } set { valueChanged = value; } }
		public string text { get; set; } = "";
		public bool isFocused { get; private set; }

		public void ActivateInputField() { isFocused = true; }
	}
}
