using DG.Tweening;
using services;
using UnityEngine;

namespace view.abilities
{
    public class RubberDuckyEffect : AbilityDestructiveEffect
    {
        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            Transform duck = transform.Find("Duck");
            Sequence sequence = base.GetEffect(targetPositions, isLeft, out time);
            sequence.InsertCallback(0f, () => SoundsManager.PlaySound(SFX.SFX_RUBBER_DUCKY_APPEAR, 0f, 0.9f));
            foreach (Vector3 target in targetPositions)
            {
                sequence.Insert(0f, duck.DOJump(target, 2f, 1, time).SetEase(Ease.InSine));
            }
            return sequence;
        }
    }
}
