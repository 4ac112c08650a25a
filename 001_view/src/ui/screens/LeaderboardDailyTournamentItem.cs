/*
 * Fills one row of a daily tournament leaderboard from a LeaderboardDailyTournamentModel. Awake
 * caches the row's child widgets by path and treats the country flag as optional. Init must run
 * after Awake; it sets the name, wins, team, flag, avatar and rank display, plus a trophy whose
 * cup type comes from the entry's tournament in the general configuration. The current player's
 * row shows "You" on the highlighted background instead of the regular one.
 */
namespace ui.screens
{
	using Match3Engine;
	using Match3Engine.Models;
	using services;
	using UnityEngine;
	using TMPro;
	using UnityEngine.UI;
	using utils;
	using controls;

	public class LeaderboardDailyTournamentItem : MonoBehaviour
	{
		public LeaderboardDailyTournamentModel itemConfig { get; private set; }

		private TMP_Text textRank;
		private TMP_Text textScore;
		private MMText textName;
		private MMText textTeam;
		private ImageLoader imageAvatar;
		private GameObject imageBackgroundRegular;
		private GameObject imageBackgroundSelf;
		private Image imageFlag;
		private Transform firstRankTrophy;

		private string userName = "You";

		private void Awake()
		{
			textRank = transform.Find("TextRank").GetComponent<TMP_Text>();
			textScore = transform.Find("ScoreContainer/Score/TextScore").GetComponent<TMP_Text>();
			textName = transform.Find("TextName").GetComponent<MMText>();
			imageAvatar = transform.Find("PlayerAvatar").GetComponent<ImageLoader>();
			textTeam = transform.Find("TextTeam").GetComponent<MMText>();
			imageBackgroundRegular = transform.Find("Background").gameObject;
			imageBackgroundSelf = transform.Find("BackgroundMe").gameObject;
			firstRankTrophy = transform.Find("DailyChampionTrophy");

			// Rows without a Flag/Country child leave imageFlag null, and Init then skips the
			// flag.
			var flagTransform = transform.Find("Flag/Country");
			if (flagTransform != null)
			{
				imageFlag = flagTransform.GetComponent<Image>();
			}
		}

		public void Init(LeaderboardDailyTournamentModel item, int rank, bool isUser, bool hideRank)
		{
			itemConfig = item;

			bool isBackgroundUsed = !isUser;

			if (isUser)
			{
				userName = "You";
			}
			else
			{
				if (string.IsNullOrEmpty(item.userName))
				{
					userName = string.Empty;
				}
				else
				{
					// Other players show only the first name taken from their full name; a null or
					// empty name leaves the label blank.
					userName = StringUtilities.GetFirstName(item.userName);
				}
			}

			textName.text = userName;
			// With hideRank, both the trophy and the number are hidden. Otherwise rank 1 shows the
			// champion trophy in place of its number, and every other rank shows the number.
			if (hideRank)
			{
				firstRankTrophy.gameObject.SetActive(false);
				textRank.gameObject.SetActive(false);
			}
			else
			{
				firstRankTrophy.gameObject.SetActive(rank == 1);
				textRank.gameObject.SetActive(rank != 1);
			}

			imageBackgroundSelf.SetActive(isUser);
			imageBackgroundRegular.SetActive(isBackgroundUsed);

			textScore.text = item.wins.ToString();
			textRank.text = rank.ToString();
			// A null team name shows the "No team" placeholder.
			textTeam.text = item.teamName != null ? item.teamName : "No team";
			if (imageFlag != null)
			{
				imageFlag.sprite = CountrySprites.GetSprite(item.country);
			}

			// An empty or null picture URL resets the avatar to its default instead of starting a
			// load.
			if (string.IsNullOrEmpty(itemConfig.pictureUrl))
			{
				imageAvatar.SetToDefault();
			}
			else
			{
				imageAvatar.LoadImage(itemConfig.pictureUrl);
			}

			// The cup type is found by matching the entry's tournamentId against the configured
			// tournaments; the trophy is then created under the TrophyPosition child.
			TournamentEventModel tournamentEvent = Configurations.general.tournaments.Find(tournament => tournament.id == itemConfig.tournamentId);
			SpecialEventTrophy.CreateTrophy(tournamentEvent.prizes.cupType, transform.Find("ScoreContainer/TrophyPosition"));
		}
	}
}
