/*
 * Spin button with a pulsing glow. The glow follows the isIntractable flag, and one click clears
 * the flag, disables the button, hides the title and raises the clicked callback. Update keeps the
 * glow in step whenever the flag changes outside ToggleIntractable.
 */
namespace view.wheel
{
    using System;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class WheelButton : MonoBehaviour, IPointerDownHandler
    {

        public Action clicked;
        
        private Button button;
        private Button buttonTransparent;
        private Image glow;
        private Image image;

        private bool isIntractable = false;
        private bool isGlowing     = false;

        /// <summary>
        /// A press anywhere on this object fades the glow at once, before the click is raised.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            StopGlow();
        }

        void Awake()
        {
            buttonTransparent = transform.Find("ButtonTransparent").GetComponent<Button>();
            button            = transform.Find("ButtonSpin").GetComponent<Button>();
            glow              = transform.Find("Glow").GetComponent<Image>();

            glow.color = new Color(1f, 1f, 1f, 0f);
            // isGlowing stays false, so the first Update sees the mismatch and starts the glow.
            isIntractable = true;

            button.onClick.AddListener(OnClicked);
            buttonTransparent.onClick.AddListener(OnClicked);
        }

        void OnClicked()
        {
            // Blocks a second click. Only Awake and ToggleIntractable set the flag true again, so
            // each enable allows a single click.
            if (isIntractable)
            {
                isIntractable       = false;
                button.interactable = false;
                
                transform.Find("TextTitle").gameObject.SetActive(false);
                clicked();
            }
        }

        void Update()
        {
            // Example: after OnClicked sets isIntractable to false while isGlowing is still true,
            // the next frame calls StopGlow.
            if (isGlowing == isIntractable) return;

            isGlowing = isIntractable;
            if (isGlowing) StartGlow();
            else StopGlow();
        }

        public void ToggleIntractable(bool isIntractable, bool isAllScreen = true)
        {
            this.isIntractable = isIntractable;
            // Setting isGlowing here as well keeps Update from starting or stopping the glow a
            // second time.
            isGlowing          = isIntractable;
            if (isGlowing) StartGlow();
            else StopGlow();

            button.interactable = isIntractable;
            buttonTransparent.gameObject.SetActive(isAllScreen);
        }

        public void StartGlow()
        {
            DOTween.Kill(glow);
            glow.gameObject.SetActive(true);
            glow.DOColor(new Color(1f, 1f, 1f, 1f), 0.5f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }

        public void StopGlow()
        {
            if (glow.gameObject.activeSelf)
            {
                DOTween.Kill(glow);
                glow.DOColor(Color.clear, 0.25f).OnComplete(() => { glow.gameObject.SetActive(false); });
            }
        }
    }
}
