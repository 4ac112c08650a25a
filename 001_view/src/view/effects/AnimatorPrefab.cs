/*
 * Resets by calling Play with hash 0 on an Animator cached in Awake. The Animator comes from this
 * object or, if it has none, from its children.
 */
using UnityEngine;
using utils;

namespace view.effects
{
    public class AnimatorPrefab : MonoBehaviour, IResettable
    {
        Animator animator;

        void Awake()
        {
            animator = GetComponent<Animator>();
            
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }
        }

        public void ResetPrefab()
        {
            animator.Play(0);
        }
    }
}
