using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using utils;
using view.effects;

namespace view.abilities
{
    /// <summary>
    /// Base of the effects of abilities that destroy slots: the ability's label enters, then the targets explode
    /// </summary>
    public class AbilityDestructiveEffect : MonoBehaviour
    {
        public bool isFlash;
        public bool isShake;
        public List<SlotView> slots = new List<SlotView>();

        /// <summary>
        /// Plays the effect towards the target positions
        /// </summary>
        /// <param name="time">when the targets are hit (the board destroys them from then on)</param>
        public virtual Sequence GetEffect(Vector3[] targetPositions, bool isLeft, out float time)
        {
            ShinyLabelEffect shiny = GetComponent<ShinyLabelEffect>();
            shiny.transform.SetParent(transform);
            Sequence sequence = shiny.Init(null, 0.7f);
            time = shiny.EnterDuration;

            sequence.InsertCallback(time, () =>
            {
                foreach (Vector3 target in targetPositions)
                {
                    Explode(target);
                }
            });
            sequence.AppendCallback(() => Destroy(gameObject, 1f));
            return sequence;
        }

        protected void Explode(Vector3 position)
        {
            Transform explosion = PrefabManager.InstantiatePrefab<Transform>(PrefabTypes.Effects.HammerExplosion);
            explosion.SetParent(transform);
            explosion.position = position;
        }
    }
}
