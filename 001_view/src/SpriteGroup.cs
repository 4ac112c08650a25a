using DG.Tweening;
using UnityEngine;

/// <summary>
/// Fades all sprites under this object together
/// </summary>
public class SpriteGroup : MonoBehaviour
{
    public Tween DOFade(float endValue, float duration)
    {
        Sequence sequence = DOTween.Sequence().SetTarget(transform);
        foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
        {
            sequence.Insert(0, sprite.DOFade(endValue, duration));
        }
        return sequence;
    }
}
