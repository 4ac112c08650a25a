/*
 * Displays one team in a team search list and opens the team info popup when its join button is
 * pressed. Init binds the team's icon, name, trophies and member count, and Start attaches the
 * join handler to the button found in Init.
 */
using Match3Engine.Models;
using services;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace view.teams
{
    public class TeamListItem : MonoBehaviour
    {
        private Image iconImage;
        private TMPro.TMP_Text nameText;
        private TMPro.TMP_Text trophiesText;
        private TMPro.TMP_Text membersText;
        private Button joinButton;
        private TeamModel team;

        private void Start()
        {
            joinButton.onClick.AddListener(() =>
            {
                controls.AppManager.Flow.GoToPlace(AppPlace.PopupTeamInfo)
                    .GetComponent<PopupTeamInfo>().Init(team);
            });
        }

        public void Init(TeamModel p_team)
        {
            team = p_team;
            iconImage = transform.Find("Image/IconImage").GetComponent<Image>();
            nameText = transform.Find("NameText").GetComponent<TMPro.TMP_Text>();
            trophiesText = transform.Find("Trophies/Text").GetComponent<TMPro.TMP_Text>();
            membersText = transform.Find("MembersText").GetComponent<TMPro.TMP_Text>();
            joinButton = transform.Find("JoinButton").GetComponent<Button>();

            // Without an icon name, the image keeps whatever sprite the prefab already has.
            if (!string.IsNullOrEmpty(team.icon))
            {
                iconImage.sprite = SharedSpritesMap.GetTeamIconSprite(team.icon);
            }

            nameText.text = team.name;
            trophiesText.text = Helpers.AddCommasToNumber(team.trophies);
            membersText.text =
                $"({team.memberCount}/{Mathf.Max(team.memberCount, controls.Configurations.general.maxUsersInTeam)}) Members";
            // Joining is allowed only while the team is below the configured member limit.
            joinButton.interactable = team.memberCount < controls.Configurations.general.maxUsersInTeam;
        }
    }
}
