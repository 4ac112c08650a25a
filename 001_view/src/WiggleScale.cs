/*
 * Oscillates the transform's scale between minRelativeScale and maxRelativeScale times the scale
 * captured in Awake while active. It restores that captured scale when deactivated through Active
 * or when destroyed.
 */
using UnityEngine;

public class WiggleScale : MonoBehaviour
{
    private Vector3 originalScale = Vector3.zero;
    public bool activeOnStart;
    public float speed = 5f;
    public float maxRelativeScale = 1.5f;
    public float minRelativeScale = 0.8f;
    private float phase;

    public bool active;
    public bool Active
    {
        get { return active; }
        set
        {
            if (active != value)
            {
                active = value;
                if (!active)
                {
                    transform.localScale = originalScale;
                }
            }
        }
    }

    private void Awake()
    {
        // Captured before any wiggle so every restore returns the authored scale; activeOnStart is
        // written to the field directly, bypassing the setter.
        originalScale = transform.localScale;
        active = activeOnStart;
    }

    private void Update()
    {
        if (active)
        {
            phase += speed * Time.deltaTime;

            float delta = maxRelativeScale - minRelativeScale;
            // With the defaults 0.8 and 1.5, sin 0 gives 0.5 * 0.7 + 0.8 = 1.15 times the
            // original, and sin 1 gives 1.5.
            transform.localScale = originalScale *
                (((Mathf.Sin(phase) + 1) / 2) * delta + minRelativeScale);
        }
    }

    private void OnDestroy()
    {
        transform.localScale = originalScale;
    }
}
