// Stand-in for UnityEngine.UI.InputField: a legacy text entry; setting text fires onValueChanged.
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
		OnChangeEvent changed = new OnChangeEvent();
		string value = "";

		public SubmitEvent onEndEdit { get { return endEdit; } set { endEdit = value; } }
		public OnChangeEvent onValueChanged { get { return changed; } set { changed = value; } }
		public int characterLimit { get; set; }
		public Text textComponent { get; set; }
		public Graphic placeholder { get; set; }
		public bool isFocused { get; private set; }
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
				changed.Invoke(v);
			}
		}

		public void ActivateInputField() { isFocused = true; }
		public void DeactivateInputField() { isFocused = false; endEdit.Invoke(value); }
	}
}
