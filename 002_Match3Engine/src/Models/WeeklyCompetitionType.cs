/*
 * Names the three kinds of weekly competition, with League at zero.
 */
namespace Match3Engine.Models
{
    public enum WeeklyCompetitionType
    {
        League,
        Country,
        Global
    }
}
