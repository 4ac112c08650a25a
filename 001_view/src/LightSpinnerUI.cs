/*
 * Animates this object's child Images as a spinner of lights by fading their alpha with DOTween
 * sequences. Awake records each child's original colour, hides the child at alpha zero and starts
 * Snake, which lights the children one after another and reschedules itself. ZebraToggle flashes
 * alternating children in opposite phase and then repeats itself or hands back to Snake, but it
 * only starts when called from outside.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using DG.Tweening;

public class LightSpinnerUI : MonoBehaviour
{
    private const int COUNTER_TILL_ZEBRA_TOGGLE = 1;
    private List<Image> sprites = new List<Image>();
    /// <summary>
    /// Kept parallel to sprites, index for index; only the alpha is read back, as the target level
    /// for TurnOn.
    /// </summary>
    private List<Color> originalColors = new List<Color>();
	public float duration = 0.6f;

    /// <summary>
    /// Counts ZebraToggle runs left; Snake resets it to one, so a ZebraToggle started after Snake
    /// runs twice (one to zero, then minus one) before calling Snake.
    /// </summary>
    private int counterTillLoops = COUNTER_TILL_ZEBRA_TOGGLE;
    private const int ZEBRA_TOGGLES = 30;

    private void Awake()
    {
        Image thisRenderer = GetComponent<Image>();
        var children = GetComponentsInChildren<Image>();
        foreach (var item in children)
        {
            // The root's own Image is skipped so only the children light up.
            if (item != thisRenderer)
            {
                sprites.Add(item);
                originalColors.Add(item.color);
                Color color = item.color;
                color.a = 0;
                item.color = color;
            }
        }

        Snake();
    }

	public void ZebraToggle()
    {
        Sequence spinningSequence = DOTween.Sequence();
        for (int i = 0; i < sprites.Count; i++)
        {
            Image currentRenderer = sprites[i];
            float currentAlpha = originalColors[i].a;
            // Even indexes fade in while odd ones fade out, then they swap after duration.
            if (i % 2 == 0)
            {
                spinningSequence.Insert(0, TurnOn(currentRenderer, currentAlpha));
                spinningSequence.Insert(duration, TurnOff(currentRenderer));
            }
            else
            {
                spinningSequence.Insert(0, TurnOff(currentRenderer));
                spinningSequence.Insert(duration, TurnOn(currentRenderer, currentAlpha));
            }
        }        

        counterTillLoops--;
        if (counterTillLoops == 0)
            spinningSequence.InsertCallback(duration * 2, ZebraToggle);
        else
            spinningSequence.InsertCallback(duration * 2, Snake);
    }

    public Tween TurnOn(Image renderer, float alpha)
    {
        return renderer.DOFade(alpha, duration / 4);
    }

    public Tween TurnOff(Image renderer)
    {
        return renderer.DOFade(0, duration / 2);
    }

    public void Snake()
    {
        counterTillLoops = COUNTER_TILL_ZEBRA_TOGGLE;

        float animationOffset = 0.05f;
        // Example: 10 children give a 0.5 s pass with each child starting 0.05 s after the
        // previous one; 30 passes plus one idle pass make Snake restart at 15.5 s.
        float loopInterval = sprites.Count * animationOffset;

        Sequence spinningSequence = DOTween.Sequence();
        for (int i = 0; i < sprites.Count; i++)
        {
            Image currentRenderer = sprites[i];
            float currentAlpha = originalColors[i].a;
            for (int j = 0; j < ZEBRA_TOGGLES; j++)
            {
                spinningSequence.Insert(j * loopInterval + i * animationOffset, TurnOn(currentRenderer, currentAlpha));
                // The fade-out starts when the duration/4 fade-in ends.
                spinningSequence.Insert(j * loopInterval + i * animationOffset + duration / 4, TurnOff(currentRenderer));
            }
        }        

        spinningSequence.InsertCallback(loopInterval * ZEBRA_TOGGLES + loopInterval, Snake);
    }
}
