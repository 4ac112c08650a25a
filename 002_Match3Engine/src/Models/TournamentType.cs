/*
 * Lists tournament types; None is -1, so Bronze takes zero.
 */
namespace Match3Engine.Models
{
    public enum TournamentType
    {
        None = -1,
        Bronze,
        Silver,
        Gold,
        Weekend,
        Diamond,
        Epic
    }
}
