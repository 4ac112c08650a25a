// Stand-in for UnityEngine.UI.InputField: a legacy text entry holding its text.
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

		SubmitEvent endEdit = new SubmitEvent();

		public SubmitEvent onEndEdit { get { return endEdit; } set { endEdit = value; } }
		public string text { get; set; } = "";
		public bool isFocused { get; private set; }

		public void ActivateInputField() { isFocused = true; }
	}
}
