/*
 * Holds inspector-edited tween settings (start time, duration, ease with its parameters, and a
 * typed float or vector value) in two named arrays and, on wake, indexes both by name so callers
 * can fetch a step by string through the indexer.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[System.Serializable]
public class TweenParams
{
    public bool editorSelected;

    public string name;
    public float start;
    public float duration;
    public Ease ease = Ease.OutQuad;
    public Vector2 easeParams = new Vector2(1.7f, 0f);
    public TweenValueType valueType;
    public float floatValue;
    public Vector3 vector3Value;
}

[System.Serializable]
public class AdditionalParam : TweenParams { }


public class AnimationSequenceParams : MonoBehaviour
{
    public TweenParams[] animationParams;
    public AdditionalParam[] additionalParams;

    public Dictionary<string, TweenParams> steps = new Dictionary<string, TweenParams>();
    public Dictionary<string, AdditionalParam> extra = new Dictionary<string, AdditionalParam>();

    void Awake()
    {
        // A later entry with a duplicate name overwrites the earlier one, and any lookup made
        // before Awake finds nothing because both dictionaries start empty.
        foreach (var t in animationParams)
        {
            steps[t.name] = t;
        }

        foreach (var t in additionalParams)
        {
            extra[t.name] = t;
        }
    }

    /// <summary>
    /// The main steps are searched before the extras, so a name present in both returns the step;
    /// an unknown name returns null instead of throwing.
    /// </summary>
    public TweenParams this[string stepName]
    {
        get
        {
            if (steps.ContainsKey(stepName))
                return steps[stepName];

            if (extra.ContainsKey(stepName))
                return extra[stepName];

            return null;
        }
    }
}
