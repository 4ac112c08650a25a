using DG.Tweening;
using services;
using UnityEngine;

namespace view.abilities
{
    /// <summary>
    /// Two slots beam out and back in at each other's places
    /// </summary>
    public class TeleportEffect : AbilityGenericEffect
    {
        private const float BEAM_DURATION = 0.4f;

        private SlotView first;
        private SlotView second;

        public void SetTargetSlots(SlotView first, SlotView second)
        {
            this.first = first;
            this.second = second;
        }

        public override Sequence GetEffect(bool isLeft, out float time)
        {
            Sequence sequence = base.GetEffect(isLeft, out time);
            sequence.InsertCallback(time, () => SoundsManager.PlaySound(SFX.SFX_TELEPORTER_DISAPPEAR, 0f, 0.9f));
            sequence.Insert(time, first.Content.DOScale(Vector3.zero, BEAM_DURATION).SetEase(Ease.InBack));
            sequence.Insert(time, second.Content.DOScale(Vector3.zero, BEAM_DURATION).SetEase(Ease.InBack));
            sequence.InsertCallback(time + BEAM_DURATION, () => SoundsManager.PlaySound(SFX.SFX_TELEPORTER_APPEAR, 0f, 0.9f));
            sequence.Insert(time + BEAM_DURATION, first.Content.DOScale(Vector3.one, BEAM_DURATION).SetEase(Ease.OutBack));
            sequence.Insert(time + BEAM_DURATION, second.Content.DOScale(Vector3.one, BEAM_DURATION).SetEase(Ease.OutBack));
            sequence.AppendCallback(() => Destroy(gameObject, 1f));
            time += BEAM_DURATION;
            return sequence;
        }
    }
}
