/*
 * Panel that initializes its child edit-team window with null only on its first Enter; later
 * Enters leave the window untouched.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace view.teams
{
    public class CreateTeamPanel : UIPanel
    {
        EditTeamWindow editTeamWindow;

        private bool isCreateTeamInitiated = false;

        private void Awake()
        {
            editTeamWindow = transform.Find("EditTeamWindow").GetComponent<EditTeamWindow>();
        }

        public override void Enter()
        {
            if (!isCreateTeamInitiated)
            {
                isCreateTeamInitiated = true;
                editTeamWindow.Init(null);
            }
        }
    }
}
