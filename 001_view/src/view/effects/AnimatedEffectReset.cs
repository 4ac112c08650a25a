/*
 * Resets by calling Play with hash 0 on this object's Animator, which is fetched again on each
 * reset.
 */
using UnityEngine;
using utils;

namespace view.effects
{
    public class AnimatedEffectReset : MonoBehaviour, IResettable
    {
        public void ResetPrefab()
        {
            var animator = GetComponent<Animator>();
            animator.Play(0, -1);
        }
    }
}
