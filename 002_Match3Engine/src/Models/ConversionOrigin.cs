/*
 * Enumerates the origins a cell conversion can carry, including ability, choice and freeze
 * origins.
 */
namespace Match3Engine.Models
{
    public enum ConversionOrigin
    {
        AbilityActivated,
        AbilityRemoved,
        ModelOnly,
        ScoreOnly,
        AbilityFillPosition,
        SelfChoice,
        OpponentsChoice,
        OpponentFreeze,
        SelfFreeze
    }
}
