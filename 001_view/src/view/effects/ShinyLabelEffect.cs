using DG.Tweening;
using services;
using UnityEngine;

namespace view.effects
{
    /// <summary>
    /// Big label that pops in over the board with spinning light beams behind it, then leaves
    /// </summary>
    public class ShinyLabelEffect : MonoBehaviour
    {
        private const float EXIT_DURATION = 0.3f;
        private const float BEAMS_ROTATION = 90f;

        public float EnterDuration = 0.6f;

        private Transform text;
        private Transform beams;

        private void Awake()
        {
            text = transform.Find("Text");
            beams = transform.Find("BeamsThick");
        }

        /// <summary>
        /// Plays the label: enter, stay for holdDuration, exit
        /// </summary>
        public Sequence Init(SFX? sfx, float holdDuration = 1f)
        {
            if (sfx != null)
            {
                SoundsManager.PlaySound(sfx.Value, 0f, 0.9f);
            }

            text.localScale = Vector3.zero;
            beams.localScale = Vector3.zero;

            Sequence sequence = DOTween.Sequence().SetTarget(transform);
            sequence.Insert(0, text.DOScale(Vector3.one, EnterDuration).SetEase(Ease.OutBack));
            sequence.Insert(0, beams.DOScale(Vector3.one, EnterDuration).SetEase(Ease.OutSine));
            sequence.Insert(0, beams.DOLocalRotate(Vector3.forward * BEAMS_ROTATION, EnterDuration + holdDuration + EXIT_DURATION, RotateMode.FastBeyond360));
            sequence.Insert(EnterDuration + holdDuration, text.DOScale(Vector3.zero, EXIT_DURATION).SetEase(Ease.InBack));
            sequence.Insert(EnterDuration + holdDuration, beams.DOScale(Vector3.zero, EXIT_DURATION).SetEase(Ease.InSine));
            return sequence;
        }
    }
}
