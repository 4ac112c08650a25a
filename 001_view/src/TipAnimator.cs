using DG.Tweening;
using UnityEngine;

/// <summary>Animation of a tip of the tip screen.</summary>
public abstract class TipAnimator : MonoBehaviour
{
    public abstract Sequence GetSequence();
}
