using System.Collections.Generic;
using DG.Tweening;
using Match3Engine.Data;
using UnityEngine;

namespace view.abilities
{
    public class AllAboardEffect : AbilityDestructiveEffect
    {
        private const float RIDE_DURATION = 0.6f;

        public Dictionary<SlotView, List<SlotView>> sourceToDestroyed = new Dictionary<SlotView, List<SlotView>>();
        public Dictionary<SlotView, SlotStatusType> directions = new Dictionary<SlotView, SlotStatusType>();

        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            Sequence sequence = base.GetEffect(targetPositions, isLeft, out time);
            foreach (var source in sourceToDestroyed)
            {
                List<SlotView> destroyed = source.Value;
                if (destroyed.Count == 0)
                {
                    continue;
                }
                // the source rides in its direction over the slots it destroys
                Vector3 end = destroyed[destroyed.Count - 1].transform.position;
                sequence.Insert(time, source.Key.Content.DOMove(end, RIDE_DURATION).SetEase(Ease.InSine));
            }
            return sequence;
        }
    }
}
