// Stand-in for TMPro.TMP_InputField: TextMesh Pro text entry holding its text, with its submit event and
// input validation delegate.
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

		SubmitEvent submit = new SubmitEvent();

		public SubmitEvent onSubmit { get { return submit; } set { submit = value; } }
		public OnValidateInput onValidateInput { get; set; }
		public string text { get; set; } = "";
	}
}
