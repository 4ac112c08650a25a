using Match3Engine.Models;
using services;
using ui.screens;

namespace view.teams
{
    public class PopupEditTeam : PopupItem
    {
        private EditTeamWindow editTeamWindow;

        private void Awake()
        {
            appPlace = AppPlace.PopupEditTeam;
            allowedPopupOnTop = new System.Collections.Generic.List<AppPlace> { AppPlace.PopupPickTeamIcon };
            editTeamWindow = content.Find("EditTeamWindow").GetComponent<EditTeamWindow>();
            editTeamWindow.onSaved = BackClicked;
        }

        public void Init(TeamModel team)
        {
            editTeamWindow.Init(team);
        }
    }
}
