using DG.Tweening;
using services;
using UnityEngine;

namespace view.abilities
{
    public class SpecialDeliveryEffect : AbilityDestructiveEffect
    {
        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            Sequence sequence = base.GetEffect(targetPositions, isLeft, out time);
            sequence.InsertCallback(0f, () => SoundsManager.PlaySound(SFX.SFX_BOOSTER_FIRECRACKER, 0f, 0.9f));
            return sequence;
        }
    }
}
