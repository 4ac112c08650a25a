/*
 * Fills one team leaderboard row from a TeamModel and looks up its child widgets by path on every
 * Init call. It keeps the model so the stats button can open the team info popup for that team.
 */
namespace ui.screens
{
	using Match3Engine.Models;
	using view.teams;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using controls;
	using services;

	public class LeaderboardTeamItem : MonoBehaviour
	{
		private TeamModel teamModel;

		public void Init(TeamModel teamModel, int rank, bool isMe)
		{
			this.teamModel = teamModel;
			
			transform.Find("Score/TextScore").GetComponent<TMP_Text>().text = teamModel.trophies.ToString("N0");
			transform.Find("TextRank").GetComponent<TMP_Text>().text = rank.ToString();
			transform.Find("TextName").GetComponent<TMP_Text>().text = teamModel.name;
			transform.Find("avatarMask/ImageAvatar").GetComponent<Image>().sprite = SharedSpritesMap.GetTeamIconSprite(teamModel.icon);
			// The player's own team gets the highlighted background and the regular one is hidden.
			transform.Find("Background").gameObject.SetActive(!isMe);
			transform.Find("BackgroundMe").gameObject.SetActive(isMe);

			transform.Find("TeamCrown").gameObject.SetActive(teamModel.wonLastSeason);

			var showInfoButton = transform.Find("ShowStatsButton").GetComponent<Button>();
			// Clearing the listeners first stops a reused row from adding another handler each
			// time Init runs.
			showInfoButton.onClick.RemoveAllListeners();
			showInfoButton.onClick.AddListener(this.ShowTeamInfo);
		}

		private void ShowTeamInfo()
		{
			PopupTeamInfo popup = AppManager.Instance.flow.GoToPlace(AppPlace.PopupTeamInfo)
			.GetComponent<PopupTeamInfo>();
			popup.Init(this.teamModel, false);
		}
	}
}
