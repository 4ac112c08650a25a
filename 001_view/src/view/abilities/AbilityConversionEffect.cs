using DG.Tweening;
using UnityEngine;
using utils;
using view.effects;

namespace view.abilities
{
    /// <summary>
    /// Base of the effects of abilities that convert slots: the ability's label enters, then a glow marks each converted slot
    /// </summary>
    public class AbilityConversionEffect : MonoBehaviour
    {
        /// <summary>
        /// Plays the effect over the conversions
        /// </summary>
        /// <param name="time">when the slots are converted</param>
        public virtual Sequence GetEffect(ConvertEffectModel[] conversions, bool isLeft, out float time)
        {
            ShinyLabelEffect shiny = GetComponent<ShinyLabelEffect>();
            shiny.transform.SetParent(transform);
            Sequence sequence = shiny.Init(null, 0.7f);
            time = shiny.EnterDuration;

            foreach (ConvertEffectModel conversion in conversions)
            {
                Vector3 position = conversion.targetPosition;
                sequence.InsertCallback(time, () =>
                {
                    Transform glow = PrefabManager.InstantiatePrefab<Transform>(PrefabTypes.Abilities.TargetGlow);
                    glow.SetParent(transform);
                    glow.position = position;
                });
            }
            sequence.AppendCallback(() => Destroy(gameObject, 1f));
            return sequence;
        }
    }
}
