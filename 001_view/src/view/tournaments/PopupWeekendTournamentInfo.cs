using ui.screens;

namespace view.tournaments
{
    public class PopupWeekendTournamentInfo : PopupItem
    {
    }
}
