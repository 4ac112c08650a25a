using System.Collections.Generic;
using DG.Tweening;
using services;
using UnityEngine;
using view.effects;

namespace view.abilities
{
    /// <summary>
    /// JeevesBot turns groups of slots around their centre; the conversions then settle the slots in their new cells
    /// </summary>
    public class JeevesBotEffect : AbilityConversionEffect
    {
        public static bool IsFirst;
        public static float delayBetweenRotations = 0.25f;

        public bool isLast;
        public List<JeevesBotViewRotationGroup> rotationGroups = new List<JeevesBotViewRotationGroup>();

        private bool isFirst = true;

        public override Sequence GetEffect(ConvertEffectModel[] conversions, bool isLeft, out float time)
        {
            IsFirst = isFirst;
            isFirst = false;

            Sequence sequence = DOTween.Sequence();
            float start = 1f;
            if (IsFirst)
            {
                start = 2f;
                ShinyLabelEffect shiny = GetComponent<ShinyLabelEffect>();
                shiny.transform.SetParent(transform);
                sequence.Insert(0f, shiny.Init(SFX.SFX_JEEVES_APPEAR, 0.7f));
            }

            for (int i = 0; i < rotationGroups.Count; i++)
            {
                JeevesBotViewRotationGroup group = rotationGroups[i];
                Vector3 center = Vector3.zero;
                group.slots.ForEach(slot => center += slot.transform.position / group.slots.Count);

                float delay = start + i / 4 * delayBetweenRotations;
                sequence.InsertCallback(delay, () => SoundsManager.PlaySound(SFX.SFX_JEEVES_GEAR_TURN, 0f, 0.9f));
                foreach (SlotView slot in group.slots)
                {
                    Vector3 offset = slot.transform.position - center;
                    Vector3 turned = group.clockwise ? new Vector3(offset.y, -offset.x) : new Vector3(-offset.y, offset.x);
                    sequence.Insert(delay, slot.transform.DOMove(center + turned, delayBetweenRotations).SetEase(Ease.InOutSine));
                }
            }

            if (isLast)
            {
                sequence.AppendCallback(() => Destroy(gameObject, 1f));
            }
            time = sequence.Duration();
            return sequence;
        }
    }
}
