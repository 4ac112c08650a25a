using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace view.abilities
{
    public class LightsabersEffect : AbilityDestructiveEffect
    {
        public List<SlotView> allToDestroy = new List<SlotView>();
        public List<List<SlotView>> sourcePairs = new List<List<SlotView>>();

        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            Sequence sequence = base.GetEffect(targetPositions, isLeft, out time);
            foreach (List<SlotView> pair in sourcePairs)
            {
                sequence.InsertCallback(0f, () => pair.ForEach(slot => slot.AddEffect(SlotEffects.WhiteGlow)));
            }
            sequence.InsertCallback(time, () => allToDestroy.ForEach(slot => slot.Content.DOPunchScale(Vector3.one * 0.2f, 0.3f)));
            return sequence;
        }
    }
}
