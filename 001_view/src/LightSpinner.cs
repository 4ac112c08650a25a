/*
 * Makes the child sprites flash as a light pattern, using DOTween sequences. Awake hides every
 * child sprite other than the object's own, keeping its original colour, then starts Wave. Wave
 * swaps alternate sprites on and off and then schedules itself again. Every sixth Wave hands off
 * to Loops, a running chase that calls Wave when it ends. The two lists stay in step by index.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class LightSpinner : MonoBehaviour
{
    private const int COUNTER_TILL_LOOPS = 6;
    /// <summary>
    /// Index i here and in originalColors refers to the same child renderer.
    /// </summary>
    private List<SpriteRenderer> sprites = new List<SpriteRenderer>();
    private List<Color> originalColors = new List<Color>();
	public float duration = 1;

    /// <summary>
    /// Wave lowers this by one each call, and the Wave that reaches zero schedules Loops, which
    /// resets it.
    /// </summary>
    private int counterTillLoops = COUNTER_TILL_LOOPS;
    private const int LOOPS = 3;

    private void Awake()
    {
        SpriteRenderer thisRenderer = GetComponent<SpriteRenderer>();
        var children = GetComponentsInChildren<SpriteRenderer>();
        foreach (var item in children)
        {
            // GetComponentsInChildren also returns the object's own renderer, so it is skipped
            // here.
            if (item != thisRenderer)
            {
                sprites.Add(item);
                originalColors.Add(item.color);
                Color color = item.color;
                color.a = 0;
                item.color = color;
            }
        }

        Wave();
    }

    private void Update()
    {
        
    }

    public void Wave()
    {
        Sequence spinningSequence = DOTween.Sequence();
        for (int i = 0; i < sprites.Count; i++)
        {
            SpriteRenderer currentRenderer = sprites[i];
            float currentAlpha = originalColors[i].a;
            // Even and odd sprites start in opposite states, and all of them swap at duration.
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
            spinningSequence.InsertCallback(duration * 2, Loops);
        else
            spinningSequence.InsertCallback(duration * 2, Wave);
    }

    public Tween TurnOn(SpriteRenderer renderer, float alpha)
    {
        renderer.gameObject.SetActive(true);
        // TurnOff deactivates the object when its fade completes, so OnStart reactivates it when
        // this fade actually begins.
        return renderer.DOFade(alpha, duration / 4).OnStart(() => renderer.gameObject.SetActive(true));
    }

    public Tween TurnOff(SpriteRenderer renderer)
    {
        return renderer.DOFade(0, duration / 2).OnComplete(() => renderer.gameObject.SetActive(false));
    }

    public void Loops()
    {
        counterTillLoops = COUNTER_TILL_LOOPS;

        float animationOffset = 0.05f;
        // With 8 sprites the interval is 0.4 s, so sprite 3 lights at 0.15, 0.55 and 0.95 s.
        float loopInterval = sprites.Count * animationOffset;

        Sequence spinningSequence = DOTween.Sequence();
        for (int i = 0; i < sprites.Count; i++)
        {
            SpriteRenderer currentRenderer = sprites[i];
            float currentAlpha = originalColors[i].a;
            for (int j = 0; j < LOOPS; j++)
            {
                spinningSequence.Insert(j * loopInterval + i * animationOffset, TurnOn(currentRenderer, currentAlpha));
                spinningSequence.Insert(j * loopInterval + i * animationOffset + duration / 4, TurnOff(currentRenderer));
            }
        }        

        // With 8 sprites Wave resumes at 1.6 s, one interval after the third pass starts.
        spinningSequence.InsertCallback(loopInterval * LOOPS + loopInterval, Wave);
    }


}
