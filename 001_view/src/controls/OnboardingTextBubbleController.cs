using DG.Tweening;
using onboarding;
using TMPro;
using UnityEngine;

namespace controls
{
    /// <summary>
    /// Small text bubble of the tutorial, with its pointer on the side the step's tooltipDirection names
    /// </summary>
    public class OnboardingTextBubbleController : MonoBehaviour
    {
        private const float SHOW_DURATION = 0.25f;

        private Transform panel;
        private TMP_Text text;
        private Transform pointerLeft;
        private Transform pointerRight;

        private void Awake()
        {
            panel = transform.Find("Panel");
            text = panel.Find("Text").GetComponent<TMP_Text>();
            pointerLeft = panel.Find("PointerLeft");
            pointerRight = panel.Find("PointerRight");
            panel.localScale = Vector3.zero;
        }

        public void InitForStep(OnboardingStep step)
        {
            Hide();
            pointerLeft.gameObject.SetActive(step.tooltipDirection == "left");
            pointerRight.gameObject.SetActive(step.tooltipDirection == "right");
        }

        public void ParseAndPlayText(string hostText)
        {
            ShowText(hostText);
        }

        public void ShowText(string message)
        {
            text.text = message;
            DOTween.Kill(panel);
            panel.DOScale(1, SHOW_DURATION).SetEase(Ease.OutBack);
        }

        public void Hide()
        {
            DOTween.Kill(panel);
            panel.DOScale(0, SHOW_DURATION).SetEase(Ease.InBack);
        }

        public void MovePanel(Vector3 localPosition, float duration)
        {
            panel.DOLocalMove(localPosition, duration);
        }

        public void MovePanelY(float localY)
        {
            panel.DOLocalMoveY(localY, SHOW_DURATION);
        }
    }
}
