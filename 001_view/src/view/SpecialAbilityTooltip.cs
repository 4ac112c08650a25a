using DG.Tweening;
using Match3Engine.Models;
using TMPro;
using UnityEngine;

namespace view
{
    /// <summary>
    /// Popup over the player's podium that explains the booster and its energy cost
    /// </summary>
    public class SpecialAbilityTooltip : MonoBehaviour
    {
        private const float SHOW_DURATION = 2.5f;
        private const float FADE_DURATION = 0.2f;

        private TextMeshProUGUI titleText;
        private TextMeshProUGUI descriptionText;
        private TextMeshProUGUI costText;
        private CanvasGroup canvasGroup;
        private SpecialAbilityModel model;
        private bool isLocked;

        private void Awake()
        {
            titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
            descriptionText = transform.Find("Description").GetComponent<TextMeshProUGUI>();
            costText = transform.Find("Cost").GetComponent<TextMeshProUGUI>();
            canvasGroup = GetComponent<CanvasGroup>();
            gameObject.SetActive(false);
        }

        public void Init(SpecialAbilityModel model)
        {
            this.model = model;
            titleText.text = model.title;
            descriptionText.text = model.description;
        }

        public void SetLocked()
        {
            isLocked = true;
            descriptionText.text = "Boosters are locked in this match";
        }

        public void Show(int energy)
        {
            costText.text = isLocked ? "" : string.Format("{0}/{1}", energy, model.cost);

            DOTween.Kill(transform);
            gameObject.SetActive(true);
            canvasGroup.alpha = 0;
            Sequence sequence = DOTween.Sequence().SetTarget(transform);
            sequence.Append(canvasGroup.DOFade(1, FADE_DURATION));
            sequence.AppendInterval(SHOW_DURATION);
            sequence.Append(canvasGroup.DOFade(0, FADE_DURATION));
            sequence.AppendCallback(() => gameObject.SetActive(false));
        }
    }
}
