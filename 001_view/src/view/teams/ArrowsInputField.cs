/*
 * Wraps a text label between left and right buttons: clicks are raised again as LeftButtonClicked
 * and RightButtonClicked, and the label is read and written as a plain string.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace view.teams
{
    public class ArrowsInputField : MonoBehaviour
    {
        private Button leftButton;
        private Button rightButton;
        private TMP_Text valueText;

        public event Action LeftButtonClicked;
        public event Action RightButtonClicked;

        private void Awake()
        {
            leftButton = transform.Find("LeftButton").GetComponent<Button>();
            rightButton = transform.Find("RightButton").GetComponent<Button>();
            valueText = transform.Find("Text").GetComponent<TMP_Text>();
            // The event is read at click time, so subscribers added after Awake are still called,
            // and with none the click does nothing.
            leftButton.onClick.AddListener(() => LeftButtonClicked?.Invoke());
            rightButton.onClick.AddListener(() => RightButtonClicked?.Invoke());
        }

        public string GetValue()
        {
            return valueText.text;
        }

        public void SetValue(string value)
        {
            valueText.text = value;
        }
    }
}
