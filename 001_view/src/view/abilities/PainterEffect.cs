using DG.Tweening;
using UnityEngine;
using utils;

namespace view.abilities
{
    public class PainterEffect : AbilityConversionEffect
    {
        public override Sequence GetEffect(ConvertEffectModel[] conversions, bool isLeft, out float time)
        {
            Sequence sequence = base.GetEffect(conversions, isLeft, out time);
            foreach (ConvertEffectModel conversion in conversions)
            {
                Vector3 position = conversion.targetPosition;
                sequence.InsertCallback(time, () =>
                {
                    Transform splash = PrefabManager.InstantiatePrefab<Transform>(PrefabTypes.Abilities.PainterSplash);
                    splash.SetParent(transform);
                    splash.position = position;
                });
            }
            return sequence;
        }
    }
}
