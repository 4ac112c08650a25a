/// <summary>Which value of a TweenParams a step animates.</summary>
public enum TweenValueType
{
    Float,
    Vector3,
}
