// Stand-in for TMPro.TMP_InputField: TextMesh Pro text entry; setting text fires onValueChanged.
using System;
using UnityEngine;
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
		OnChangeEvent changed = new OnChangeEvent();
		string value = "";

		public SubmitEvent onSubmit { get { return submit; } set { submit = value; } }
		public SubmitEvent onEndEdit { get { return endEdit; } set { endEdit = value; } }
		public OnChangeEvent onValueChanged { get { return changed; } set { changed = value; } }
		public OnValidateInput onValidateInput { get; set; }
		public int characterLimit { get; set; }
		public TMP_Text textComponent { get; set; }
		public Graphic placeholder { get; set; }
		public bool isFocused { get; private set; }
		public bool readOnly { get; set; }
		public string text
		{
			get { return value; }
			set
			{
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit)
					v = v.Substring(0, characterLimit);
				if (v == this.value)
					return;
				this.value = v;
				if (textComponent != null)
					textComponent.text = v;
				changed.Invoke(v);
			}
		}

		public void SetTextWithoutNotify(string input) { value = input ?? ""; }
		public void ActivateInputField() { isFocused = true; }
		public void DeactivateInputField() { isFocused = false; }
	}
}
