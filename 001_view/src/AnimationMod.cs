/*
 * On wake, sets this object's Animator, if present, to AnimationSpeed and, when RandomizeOffset is
 * on, jumps layer 0's current state to a random normalized time between 0.1 and 1 so several
 * instances do not play in step.
 */
using UnityEngine;

public class AnimationMod : MonoBehaviour
{
    public float AnimationSpeed = 1.0f;
    public bool RandomizeOffset = true;

    private void Awake()
    {
        Animator animator = gameObject.GetComponent<Animator>();
        if (animator != null)
        {
            if (RandomizeOffset)
            {
                float offset = UnityEngine.Random.Range(0.1f, 1.0f);
                animator.Play(0, 0, offset);
            }
            animator.speed = AnimationSpeed;
        }
    }

    private void Update() { }
}
