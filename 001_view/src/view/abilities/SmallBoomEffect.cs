using DG.Tweening;
using UnityEngine;

namespace view.abilities
{
    public class SmallBoomEffect : AbilityDestructiveEffect
    {
        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            isShake = true;
            return base.GetEffect(targetPositions, isLeft, out time);
        }
    }
}
