/*
 * Pulses a white Image's alpha between 0 and 1 along a sine wave while Active is true. Switching
 * Active off leaves the Image transparent white, and phase keeps its value so a restart resumes
 * mid-wave.
 */
using UnityEngine;
using UnityEngine.UI;

public class WiggleFade : MonoBehaviour
{
    public float speed;
    private float phase;
    private bool active;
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
                    var c = Color.white;
                    c.a = 0;
                    spriteRenderer.color = c;
                }
            }
        }
    }

    private Image spriteRenderer;

    private void Awake()
    {
        spriteRenderer = GetComponent<Image>();
    }

    private void Update()
    {
        if (active)
        {
            phase += speed * Time.deltaTime;

            var c = Color.white;
            // Maps sin from [-1,1] to [0,1]: phase π/2 gives alpha 1, 0 gives 0.5 and 3π/2 gives
            // 0.
            c.a = (Mathf.Sin(phase) + 1) / 2;
            spriteRenderer.color = c;
        }
    }
}
