/*
 * Animates the lights on the wheel pegs with DOTween sequences that restart themselves from a
 * final callback. Wave blinks alternate lights and Loops runs a chase around the ring.
 * currentSequence holds the newest sequence, so PlayOff can kill it and blank every light.
 */
namespace view.wheel
{
    using System.Collections.Generic;
    using DG.Tweening;
    using UnityEngine;

    public class WheelLights : MonoBehaviour
    {
        private List<SpriteRenderer> lights;
        private Sequence currentSequence;

        void Awake()
        {
            lights = new List<SpriteRenderer>();
            foreach (Transform pegTransform in transform.Find("Container/Wheel/Pegs"))
            {
                // Each peg's first child holds its light sprite, taken in hierarchy order.
                lights.Add(pegTransform.GetChild(0).GetComponent<SpriteRenderer>());
            }
        }

        public void Wave()
        {
            Sequence sequence = DOTween.Sequence();
            for (int i = 0; i < lights.Count; i++)
            {
                SpriteRenderer light = lights[i];
                // Even lights fade on and then off, while odd lights fade off and then on, so
                // neighbouring lights alternate.
                if (i % 2 == 0)
                {
                    sequence.Insert(0f, ToggleLight(light, true));
                    sequence.Insert(0.3f, ToggleLight(light, false));
                }
                else
                {
                    sequence.Insert(0f, ToggleLight(light, false));
                    sequence.Insert(0.3f, ToggleLight(light, true));
                }
            }
            // The last fade ends at 0.55 seconds, and there the callback builds a fresh sequence
            // to keep the blinking going.
            sequence.InsertCallback(sequence.Duration(true), () => Wave());
            currentSequence = sequence;
        }

        public void Loops(bool isLeft)
        {
            float step  = 0.05f;
            float total = lights.Count * step;
            
            Sequence sequence = DOTween.Sequence();
            for (int i = 0; i < lights.Count; i++)
            {
                // isLeft walks the list forward; otherwise it walks the list backward.
                SpriteRenderer light = lights[isLeft ? i : lights.Count - i - 1];
                float          delay = i * step;

                sequence.Insert(delay, ToggleLight(light, true));
                sequence.Insert(delay + 0.3f, ToggleLight(light, false));
            }
            // Example: 20 lights give a 1 second pass. The next pass starts at that point, while
            // the last lights are still fading.
            sequence.InsertCallback(total, () => { Loops(isLeft); });
            currentSequence = sequence;
        }

        public void PlayOff()
        {
            if(currentSequence != null) currentSequence.Kill();
            foreach (SpriteRenderer light in lights)
            {
                light.color = new Color(1f, 1f, 1f, 0f);
            }
        }

        private Tween ToggleLight(SpriteRenderer light, bool isOn)
        {
            return light.DOColor(new Color(1f, 1f, 1f, isOn ? 1 : 0), 0.25f);
        }
    }
}
