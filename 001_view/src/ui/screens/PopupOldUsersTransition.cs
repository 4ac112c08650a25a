/*
 * Shows a sequence of full-screen panels in a horizontal snapping scroll view, with a dot row
 * marking the current panel. Dragging and the Next button both set currentScreenIndex; Update then
 * moves the dot highlight and the button label to match. Pressing the button on the last panel
 * closes the popup.
 */
using cherrydev.BetterButton;
using DG.Tweening;
using services;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using utils;
using controls;

namespace ui.screens
{
    public class PopupOldUsersTransition : PopupItem
    {
        public float moveDuration = 0.3f;

        private CanvasGroup mainCanvasGroup;

        private ScrollRect scrollRect;
        private HorizontalScrollSnap scrollSnap;

        private Button nextButton;

        private TextMeshProUGUI nextText;

        private Image[] dots;

        /// <summary>
        /// Lags currentScreenIndex until the next Update; both start at 0, which matches the dot
        /// Awake makes white.
        /// </summary>
        private int activeDotIndex;

        private int currentScreenIndex;

        private List<PopupOldUsersPanel> panels;

        private void Awake()
        {
            appPlace = AppPlace.PopupOldUsersTransition;
            allowedPopupOnTop = new List<AppPlace>
            {
                AppPlace.PopupMasterLeagueExplanation
            };
            mainCanvasGroup = GetComponent<CanvasGroup>();
            scrollRect = content.transform.Find("ScrollView").GetComponent<ScrollRect>();
            scrollSnap = scrollRect.GetComponent<HorizontalScrollSnap>();
            nextButton = content.transform.Find("NextButton").GetComponent<Button>();
            nextButton.onClick.AddListener(MoveToNextScreen);
            nextText = nextButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            panels = scrollRect.content.GetComponentsInChildren<PopupOldUsersPanel>().ToList();
            // Snapping after a drag can land on any panel, including earlier ones, and the dots
            // follow it.
            scrollSnap.onDragEnd += (childIndex) =>
            {
                currentScreenIndex = childIndex;
            };
            dots = content.transform.Find("Dots").GetComponentsInChildren<Image>();

            foreach (var dot in dots)
            {
                dot.color = Color.gray;
            }

            // Requires at least one Image under Dots.
            dots[0].color = Color.white;
        }

        public override Tween Enter()
        {
            InitEnter();
            backdrop.color = Color.white;
            mainCanvasGroup.alpha = 0;
            
            Sequence sequence = DOTween.Sequence().SetTarget(this);
            // Init runs when the fade starts, so the panels are sized and the view is reset to the
            // first one while the popup is still transparent.
            sequence.Append(mainCanvasGroup.DOFade(1, 0.3f).OnStart(Init));

            sequence.AppendCallback(() => { entered?.Invoke(); });

            return sequence;
        }

        public override Tween Exit()
        {
            var ss = GetComponentsInChildren<SpriteRenderer>();
            foreach (var sr in ss)
            {
                sr.DOFade(0, 0.2f);
            }

            var particles = GetComponentsInChildren<ParticleSystem>();
            foreach (var particle in particles)
            {
                particle.gameObject.SetActive(false);
            }

            return base.Exit();
        }

        public void Init()
        {
            HorizontalLayoutGroup contentHLG = scrollRect.content.GetComponent<HorizontalLayoutGroup>();
            // With no spacing or padding and every panel at full-screen size, each snap step moves
            // exactly one panel width.
            contentHLG.spacing = 0;
            contentHLG.padding.right = 0;
            contentHLG.padding.left = 0;
            foreach (Transform screen in scrollRect.content)
            {
                screen.GetComponent<RectTransform>().sizeDelta = SuperThinHeightPatch.GetFullScreenSize();
            }

            // Layout must update before MovoTo so it reads the new panel positions. A duration of
            // 0 jumps straight to the first panel.
            Canvas.ForceUpdateCanvases();
            scrollSnap.MovoTo(0, 0);
        }

        private void MoveToNextScreen()
        {
            // With 3 panels, index 1 gives 3 > 2 and moves to panel 2. At index 2, 3 > 3 is false,
            // so the popup closes.
            if (scrollRect.content.childCount > currentScreenIndex + 1)
            {
                currentScreenIndex++;
                // panels is indexed by screen position, so the panel order found in Awake must
                // match the content's child order.
                scrollSnap.MovoTo(currentScreenIndex, panels[currentScreenIndex].transitionDuration).SetEase(Ease.OutBack);
            }
            else
            {
                BackClicked();
            }
        }

        private void Update()
        {
            if (currentScreenIndex != activeDotIndex)
            {
                // DOKill stops any colour tween still running on that dot before a new one starts,
                // so a quick change of page cannot leave two tweens fighting.
                dots[activeDotIndex].DOKill();
                dots[activeDotIndex].DOColor(Color.gray,0.2f);
                activeDotIndex = currentScreenIndex;
                dots[activeDotIndex].DOKill();
                dots[activeDotIndex].DOColor(Color.white,0.2f);

                // The label reads Close on the last dot and Next on every other.
                nextText.text = activeDotIndex < dots.Length -1 ? "Next" : "Close";
            }
        }

        private void OnContactClicked()
        {
            EMailWrapper.SendEmail(null);
        }
    }
}
