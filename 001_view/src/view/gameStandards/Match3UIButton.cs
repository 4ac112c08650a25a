/*
 * Adds click sounds, an optional bounce and interactable-based tinting to a Button or Toggle on
 * the same object. Awake collects child Text, TextMeshPro and Image transforms, minus ignored
 * ones, and hooks the click or value-change event. Update watches the Selectable's interactable
 * flag and retints the collected children white when enabled, or grey at disabledColorAlpha when
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using services;

namespace view.gameStandards
{

    [RequireComponent(typeof(Selectable))]
    public class Match3UIButton : MonoBehaviour
    {
        public bool changeColor = true;
        public bool isBack;
        public bool bounceOnClick;
        public float disabledColorAlpha = 0.5f;
        public Transform[] ignoreChild;
        private Selectable selectable;
        private List<Transform> children;
        private bool isInteractable;
        private ColorBlock colors;
        public bool ignoreTextChildren;

        void Awake()
        {
            children = new List<Transform>();
            // Inactive children are included; the button's own transform is removed afterwards, so
            // its own graphic is never tinted.
            children.AddRange(GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Select(text => text.transform));
            children.AddRange(GetComponentsInChildren<Text>(true).Select(text => text.transform));
            children.AddRange(GetComponentsInChildren<Image>(true).Select(text => text.transform));
            children.Remove(transform);
            children.RemoveAll(child => ignoreChild.Contains(child));

            // A Button takes precedence over a Toggle; with neither, the component throws during
            // Awake.
            if (GetComponent<Button>() != null)
            {
                selectable = GetComponent<Button>();
                GetComponent<Button>().onClick.AddListener(OnButtonClick);
            }
            else if (GetComponent<Toggle>() != null)
            {
                selectable = GetComponent<Toggle>();
                GetComponent<Toggle>().onValueChanged.AddListener(OnToggle);
            }
            else
            {
                throw new Exception("No button or toggle components present in " + gameObject.name);
            }

            // Only these colors are set on the default ColorBlock; SetColor reads the normal and
            // disabled ones.
            colors.normalColor = new Color(1, 1, 1, 1);
            colors.pressedColor = new Color(0.78f, 0.78f, 0.78f, 1);
            colors.disabledColor = new Color(0.7f, 0.7f, 0.7f, disabledColorAlpha);
        }

        void Start()
        {
            isInteractable = selectable.interactable;
            selectable.IsInteractable();
            SetColor(false);
        }

        void Update()
        {
            // Polls the flag each frame and retints only when it flips.
            if (isInteractable != selectable.interactable)
            {
                isInteractable = selectable.interactable;
                SetColor(false);
            }
        }

        public void OnButtonClick()
        {
            if (isBack)
            {
                SoundsManager.PlaySound(SFX.UI_BACK, 0, 0.9f);
            }
            else
            {
                SoundsManager.PlaySound(SFX.UI_CLICK, 0, 0.9f);
            }

            if (bounceOnClick && !DG.Tweening.DOTween.IsTweening(transform))
            {
                // Grows the scale by 0.2 over 0.2 s, then yoyos back, so a scale of 1 goes to 1.2
                // and back to 1 in 0.4 s; skipped while another tween runs on the transform.
                transform.DOScale(Vector3.one * 0.2f, 0.2f).SetRelative().SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutSine);
            }
        }

        public void OnToggle(bool val)
        {
            SoundsManager.PlaySound(SFX.UI_CLICK, 0, 0.9f);
        }

        void SetColor(bool isAnimate = true)
        {
            if (!changeColor)
                return;

            Color color = colors.normalColor;
            if (!isInteractable)
                color = colors.disabledColor;

            // Every call shown passes false, so the color is applied with a zero-length tween.
            float time = isAnimate ? 0.15f : 0f;
            foreach (var child in children)
            {
                // With ignoreTextChildren set, text children fall through to the Image check and
                // are left untinted unless they also carry an Image.
                if (!ignoreTextChildren && child.GetComponent<Text>() != null)
                {
                    child.GetComponent<Text>().DOColor(color, time);
                }
                else if (!ignoreTextChildren && child.GetComponent<TMPro.TextMeshProUGUI>())
                {
                    child.GetComponent<TMPro.TextMeshProUGUI>().DOColor(color, time);
                }
                else if (child.GetComponent<Image>())
                {
                    child.GetComponent<Image>().DOColor(color, time);
                }
            }
        }
    }
}
