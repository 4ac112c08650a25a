using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace view.abilities
{
    public class ReplayExplosionsEffect : AbilityDestructiveEffect
    {
        private const float MOVE_INTERVAL = 0.4f;

        /// <summary>
        /// Slots of the replayed moves, each move ended by a null
        /// </summary>
        public List<SlotView> explodedMoves = new List<SlotView>();

        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            Sequence sequence = base.GetEffect(targetPositions, isLeft, out time);
            int move = 0;
            foreach (SlotView slot in explodedMoves)
            {
                if (slot == null)
                {
                    move++;
                    continue;
                }
                sequence.InsertCallback(move * MOVE_INTERVAL, () => slot.AddEffect(SlotEffects.WhiteGlow));
            }
            time += move * MOVE_INTERVAL;
            return sequence;
        }
    }
}
