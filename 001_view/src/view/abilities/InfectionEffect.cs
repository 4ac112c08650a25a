using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace view.abilities
{
    public class InfectionEffect : AbilityDestructiveEffect
    {
        private const float SPREAD_INTERVAL = 0.3f;

        public Dictionary<SlotView, List<SlotView>> sourceToTargetInfections = new Dictionary<SlotView, List<SlotView>>();
        public List<SlotView> infectedSlots = new List<SlotView>();

        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            Sequence sequence = base.GetEffect(targetPositions, isLeft, out time);
            foreach (var infection in sourceToTargetInfections)
            {
                SlotView source = infection.Key;
                sequence.InsertCallback(0f, () => source.AddColorGlow());
                for (int i = 0; i < infection.Value.Count; i++)
                {
                    SlotView target = infection.Value[i];
                    sequence.InsertCallback((i + 1) * SPREAD_INTERVAL, () => target.AddColorGlow(source.Slot.color));
                }
            }
            sequence.InsertCallback(time, () => infectedSlots.ForEach(slot => slot.RemoveColorGlow()));
            return sequence;
        }
    }
}
