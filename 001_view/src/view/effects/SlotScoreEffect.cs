using DG.Tweening;
using Match3Engine.Data;
using TMPro;
using UnityEngine;

namespace view.effects
{
    /// <summary>
    /// Score text that rises from a slot and fades out
    /// </summary>
    public class SlotScoreEffect : MonoBehaviour
    {
        private const float RISE = 60f;
        private const float DURATION = 1.2f;

        private TextMeshProUGUI label;

        private void Awake()
        {
            label = GetComponentInChildren<TextMeshProUGUI>();
        }

        public void Show(string text, SlotColor color)
        {
            label.text = text;
            label.color = color == SlotColor.Blue || color == SlotColor.Red ? utils.GameColors.GetAbilityColor(color == SlotColor.Blue) : Color.white;
            label.alpha = 1f;

            Sequence sequence = DOTween.Sequence().SetTarget(transform);
            sequence.Append(transform.DOLocalMoveY(RISE, DURATION).SetRelative().SetEase(Ease.OutSine));
            sequence.Insert(DURATION / 2, label.DOFade(0, DURATION / 2));
            sequence.AppendCallback(() => Destroy(gameObject));
        }
    }
}
