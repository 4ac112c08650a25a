/*
 * Lists the sources a cup can be credited to.
 */
namespace Match3Engine.Models
{
    public enum CupSource
    {
        Tournament,
        MastersLeague,
        SpecialEvent,
        Core
    }
}
