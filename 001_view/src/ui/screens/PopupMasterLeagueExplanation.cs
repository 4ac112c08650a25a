/*
 * Runs a paged, horizontally snapping explanation popup. Awake wires the next button, puts the
 * configured Masters League trophy threshold in place of the literal "2900" in every page text,
 * and greys every dot except the first. Enter lays out the pages and fades the popup in. The next
 * button and drag-end both set currentScreenIndex, and Update follows that index to recolor the
 * dots and relabel the button.
 */
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using controls;
using DG.Tweening;
using UnityEngine.UI.Extensions;

namespace ui.screens {
    public class PopupMasterLeagueExplanation : PopupItem {

        // external references
        private CanvasGroup mainCanvasGroup;
        private ScrollRect scrollRect;
        private HorizontalScrollSnap scrollSnap;
        private Button nextButton;
        private TextMeshProUGUI nextText;
        private Image[] dots;

        // internal
        private int activeDotIndex = 0;
        /// <summary>
        /// Set by the next button and by the snap's drag-end event; Update compares it with
        /// activeDotIndex to detect a page change.
        /// </summary>
        private int currentScreenIndex = 0;

        public PopupMasterLeagueExplanation() {
        }

        private void Awake() {
            appPlace = AppPlace.PopupMasterLeagueExplanation;
            bringAllRenderesToFront = true;

            mainCanvasGroup = GetComponent<CanvasGroup>();
            scrollRect = content.Find("ScrollView").GetComponent<ScrollRect>();
            scrollSnap = scrollRect.GetComponent<HorizontalScrollSnap>();
            nextButton = content.Find("NextButton").GetComponent<Button>();
            nextButton.onClick.AddListener(MoveToNextScreen);
            nextText = nextButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();

            // place trophy threshold
            TMP_Text[] texts = scrollRect.content.GetComponentsInChildren<TMP_Text>();
            foreach (TMP_Text t in texts) {
                string value = Configurations.GetMastersLeagueTrophyThreshold().ToString();
                // Only the exact string "2900" is replaced, so any page text that shows the
                // threshold must contain that literal.
                t.text = t.text.Replace("2900", value);
            }

            scrollSnap.onDragEnd += (childIndex)=> {
                currentScreenIndex = childIndex;
            };

            // dots control
            dots = content.transform.Find("Dots").GetComponentsInChildren<Image>();
            foreach(Image dot in dots) {
                dot.color = Color.gray;
            }
            // Update recolors only on a change, so the starting dot, which matches activeDotIndex
            // 0, is lit here.
            dots[0].color = Color.white;
        }

        public override Tween Enter() {
            Init();

            InitEnter();
            backdrop.color = Color.white;
            mainCanvasGroup.alpha = 0f;

            Sequence s = DOTween.Sequence().SetTarget(this);
            s.Append(mainCanvasGroup.DOFade(1f, 0.3f));
            s.AppendCallback(()=> {
                entered?.Invoke();
            });

            return s;
        }

        public void Init() {
            HorizontalLayoutGroup group = scrollRect.content.GetComponent<HorizontalLayoutGroup>();
            // Spacing is half the width left over beside a 1080:1920 page at the current height;
            // on a 1440x1920 screen, (1440 - 1080) * 0.5 = 180, which is also used as padding so
            // each page sits centered.
            group.spacing = (Screen.width - (Screen.height / 1920f * 1080f)) * 0.5f;
            group.padding.right = group.padding.left = (int)group.spacing;
            // Rebuilds the layout with the new spacing before the snap jumps instantly to page 0.
            Canvas.ForceUpdateCanvases();

            scrollSnap.MovoTo(0, 0);
        }

        private void MoveToNextScreen() {
            // With 3 pages and index 2 the check fails, so the last press calls BackClicked
            // instead.
            if (scrollRect.content.childCount > (currentScreenIndex + 1)) {
                ++currentScreenIndex;
                Tween t = scrollSnap.MovoTo(currentScreenIndex, 0.3f).SetEase(Ease.OutBack);
            } else {
                BackClicked();
            }
        }

        private void Update() {
            if (currentScreenIndex != activeDotIndex) {
                // Killing the running color tween first stops an older fade from overriding the
                // new color.
                dots[activeDotIndex].DOKill();
                dots[activeDotIndex].DOColor(Color.gray, 0.2f);
                activeDotIndex = currentScreenIndex;
                dots[activeDotIndex].DOKill();
                dots[activeDotIndex].DOColor(Color.white, 0.2f);
                // The last dot labels the button Close, matching where MoveToNextScreen stops
                // advancing.
                nextText.text = (activeDotIndex < dots.Length - 1)? "Next" : "Close";
            }
        }
    }
}
