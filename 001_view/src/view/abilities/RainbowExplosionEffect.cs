using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace view.abilities
{
    public class RainbowExplosionEffect : AbilityDestructiveEffect
    {
        private const float BLAST_INTERVAL = 0.2f;

        public Dictionary<SlotView, List<SlotView>> sourceToTargetExploded = new Dictionary<SlotView, List<SlotView>>();
        public Dictionary<SlotView, Vector3> sourceToBoardPosition = new Dictionary<SlotView, Vector3>();

        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            Sequence sequence = base.GetEffect(targetPositions, isLeft, out time);
            int index = 0;
            foreach (var source in sourceToTargetExploded)
            {
                Vector3 origin = sourceToBoardPosition[source.Key];
                sequence.InsertCallback(time + index * BLAST_INTERVAL, () => Explode(origin));
                index++;
            }
            return sequence;
        }
    }
}
