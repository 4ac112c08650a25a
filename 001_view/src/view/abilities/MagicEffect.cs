using DG.Tweening;
using Match3Engine.Data;
using UnityEngine;

namespace view.abilities
{
    public class MagicEffect : AbilityDestructiveEffect
    {
        public SlotColor slotColor;

        public override Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            foreach (Transform wand in transform.Find("Wands"))
            {
                wand.gameObject.SetActive(wand.name == slotColor.ToString());
            }
            return base.GetEffect(targetPositions, isLeft, out time);
        }
    }
}
