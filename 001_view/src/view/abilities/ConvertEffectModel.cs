using Match3Engine.Models;
using UnityEngine;

namespace view.abilities
{
    /// <summary>
    /// One slot that an ability converts: the new slot and the world position it lands on
    /// </summary>
    public class ConvertEffectModel
    {
        public SlotModel target;
        public Vector3 targetPosition;

        public ConvertEffectModel(SlotModel target, Vector3 targetPosition)
        {
            this.target = target;
            this.targetPosition = targetPosition;
        }
    }
}
