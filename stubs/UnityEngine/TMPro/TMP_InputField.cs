// Stand-in for TMPro.TMP_InputField: TextMesh Pro text entry holding its text, with its value changed, end of edit
// and submit events and input validation delegate (the host types into it).
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		SubmitEvent submit = new SubmitEvent();
		SubmitEvent endEdit = new SubmitEvent();
		OnChangeEvent valueChanged = new OnChangeEvent();

		public SubmitEvent onSubmit { get { return submit; } set { submit = value; } }
		public SubmitEvent onEndEdit { get { return endEdit; } set { endEdit = value; } }
		public OnChangeEvent onValueChanged { get { return valueChanged; } set { valueChanged = value; } }
		public OnValidateInput onValidateInput { get; set; }
		public string text { get; set; } = "";
	}
}
