using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace ui.matchEnd
{
    /// <summary>
    /// The non-generic subclass marked [Serializable] lets Unity serialize this bool event as a
    /// field.
    /// </summary>
    [Serializable]
    public class ValueChangeEvent : UnityEvent<bool> { }

    /// <summary>
    /// Button-based toggle: each click flips Value, which swaps whether OnObject or OffObject is
    /// shown, then raises onChange.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class CustomToggle : MonoBehaviour
    {
        public GameObject OnObject;
        public GameObject OffObject;

        public ValueChangeEvent onChange;

        private bool _value;

        public bool interactable
        {
            get => GetComponent<Button>().interactable;
            set
            {
                GetComponent<Button>().interactable = value;
                // Greys the first TextMeshProUGUI among the children, inactive ones included, so
                // the label matches the disabled state.
                GetComponentInChildren<TextMeshProUGUI>(true).color = value ? Color.white : Color.grey;
            }
        }

        public bool Value
        {
            // Setting Value only updates the visuals and never raises onChange, so code can set
            // the state without triggering listeners.
            set
            {
                _value = value;

                if (OnObject != null)
                    OnObject.SetActive(value);
                if (OffObject != null)
                    OffObject.SetActive(!value);
            }
            get => _value;
        }

        void Awake()
        {
            // Creates the event when none was assigned, so Invoke in ToggleValue always has a
            // target.
            if (onChange == null) onChange = new ValueChangeEvent();
            GetComponent<Button>().onClick.AddListener(ToggleValue);
        }

        private void ToggleValue()
        {
            Value = !Value;
            // Raised after the flip, so listeners get the new value; going from false to true
            // passes true.
            onChange.Invoke(Value);
        }
    }

    /// <summary>
    /// Shows one player's rematch answer: Awake hides both icons and clears the name, then
    /// SetPlayer reveals the chosen icon and fades it in.
    /// </summary>
    public class PlayerRematchIndicator : MonoBehaviour
    {
        public bool IsYes { get; private set; }

        private Image yes;
        private Image no;

        void Awake()
        {
            yes = transform.Find("Yes").GetComponent<Image>();
            no = transform.Find("No").GetComponent<Image>();
            transform.Find("PlayerName").GetComponent<TMP_Text>().text = String.Empty;
            // Starting from a clear colour lets the DOColor tween in SetPlayer fade the icon in
            // from invisible.
            yes.color = Color.clear;
            yes.gameObject.SetActive(false);
            no.color = Color.clear;
            no.gameObject.SetActive(false);
        }

        public Tween SetPlayer(bool isYes, string name)
        {
            IsYes = isYes;
            
            Image image;
            
            if (isYes)
            {
                image = yes;
            }
            else
            {
                image = no;
            }
            
            yes.gameObject.SetActive(IsYes);
            no.gameObject.SetActive(!IsYes);
            
            transform.Find("PlayerName").GetComponent<TMP_Text>().text = name;

            // Returns the 0.25-second fade to white so callers can sequence it; the icon is
            // already active by this point.
            return image.DOColor(Color.white, 0.25f);
        }
    }
}
