/*
 * Fills one weekly leaderboard row from a LeaderboardEntryModel and handles its two buttons. Awake
 * caches the child widgets by path and wires the challenge and stats buttons once. Init must
 * follow; it writes the name, score, team, flag, avatar and rank, and also stores the rank back
 * into the model. OnVSClicked records the challenge time in PlayerPrefs and sends the challenge
 * through the network manager. ShowUserStats opens the stats popup with local state for the
 * player's own row and loads remote stats for anyone else.
 */
namespace ui.screens
{
	using controls;
	using Match3Engine;
	using Match3Engine.Data;
	using Match3Engine.Models;
	using network;
	using ui.notifications;
	using ui.profile;
	using services;
	using view.store;
	using UnityEngine;
	using TMPro;
	using UnityEngine.UI;
	using utils;
	using utils.facebook;

	public class LeaderboardUserItem : MonoBehaviour
	{
		public LeaderboardEntryModel itemConfig { get; private set; }

		private TMP_Text textRank;
		private TMP_Text textScore;
		private MMText textName;
		private TMP_Text textNameShort;
		private MMText textTeam;
		private TMP_Text textTeamShort;
		private Button buttonVs;
		private Button buttonShowStats;
		private ImageLoader imageAvatar;
		private GameObject imageBackgroundRegular;
		private GameObject imageBackgroundSelf;
		private Image imageFlag;

		private string userName = "You";

		/// <summary>
		/// Prefix of the PlayerPrefs key that OnVSClicked writes. The user id and entry id follow,
		/// joined with underscores, e.g. "challenged_u1_e7".
		/// </summary>
		public const string CHALLENGE_DATE_PREFIX = "challenged_";
		public const int CHALLENGE_MINUTES_COOLDOWN = 15;

		private void Awake()
		{
			buttonVs = transform.Find("ButtonVS").GetComponent<Button>();
			buttonShowStats = transform.Find("ShowStatsButton").GetComponent<Button>();
			textRank = transform.Find("TextRank").GetComponent<TMP_Text>();
			textScore = transform.Find("Score/TextScore").GetComponent<TMP_Text>();
			textName = transform.Find("TextName").GetComponent<MMText>();
			textNameShort = transform.Find("TextNameShort").GetComponent<TMP_Text>();
			imageAvatar = transform.Find("avatarMask/ImageAvatar").GetComponent<ImageLoader>();
			textTeam = transform.Find("TextTeam").GetComponent<MMText>();
			textTeamShort = transform.Find("TextTeamShort").GetComponent<TMP_Text>();
			imageBackgroundRegular = transform.Find("Background").gameObject;
			imageBackgroundSelf = transform.Find("BackgroundMe").gameObject;

			buttonVs.onClick.AddListener(OnVSClicked);
			buttonShowStats.onClick.AddListener(ShowUserStats);
			
			var flagTransform = transform.Find("Flag/Country");
			if (flagTransform != null)
			{
				imageFlag = flagTransform.GetComponent<Image>();
			}
		}

		public void Init(LeaderboardEntryModel item, int rank, bool isUser, WeeklyLeaderboardTab tab)
		{
			itemConfig = item;

			var isBackgroundUsed = !isUser;

			if (isUser)
			{
				// The player's own row always reads "You", whatever name the entry carries.
				userName = "You";
			}
			else
			{
				if (string.IsNullOrEmpty(itemConfig.userName))
				{
					userName = string.Empty;
				}
				else
				{
					userName = StringUtilities.GetFirstName(itemConfig.userName);
				}
			}

			imageBackgroundSelf.SetActive(isUser);
			imageBackgroundRegular.SetActive(isBackgroundUsed);
			// The rank is written into the model itself, so itemConfig carries the position this
			// row displays.
			itemConfig.rank = rank;

			textScore.text = Helpers.AddCommasToNumber(item.trophiesEarned);
			textRank.text = rank.ToString();
			textName.text = userName;
			textNameShort.text = userName;

			// Both the full and short team labels get the same text, with "No Team" for a null or
			// empty name.
			if (!string.IsNullOrEmpty(item.teamName))
			{
				textTeam.text = item.teamName;
				textTeamShort.text = item.teamName;
			}
			else
			{
				textTeam.text = "No Team";
				textTeamShort.text = "No Team";
			}

			buttonVs.interactable = true;
			var enableChallenge = false;
			// enableChallenge is fixed at false, so the button is hidden and the title block below
			// does not run.
			buttonVs.gameObject.SetActive(enableChallenge);
			if (enableChallenge)
			{
				string title = "Challenge";
				FriendUserState friendUserState = MainUser.Instance.FindFriendByFbUserId(item.fbUserId);
				// When there is a match history against this friend, the title adds a small record
				// line, e.g. "Challenge\n<size=28>Won 3/5</size>" for 3 wins in 5 games.
				if (friendUserState != null && friendUserState.playedAgainst > 0)
				{
					title = string.Format("Challenge\n<size=28>Won {0}/{1}</size>", friendUserState.wonAgainst, friendUserState.playedAgainst);
				}
				buttonVs.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = title;
			}
			if (imageFlag != null)
			{
				imageFlag.sprite = CountrySprites.GetSprite(item.country);
			}

			// Starts from the default avatar. A Facebook id requests that large profile picture,
			// and when picUrl is also set, its load is requested after the Facebook one.
			imageAvatar.GetComponent<Image>().sprite = SharedSpritesMap.GetSprite("default_avatar");
			if (!string.IsNullOrEmpty(itemConfig.fbUserId))
			{
				imageAvatar.LoadImage(FacebookUser.GetPicURLFromID(itemConfig.fbUserId, "large"));
			}
			if (!string.IsNullOrEmpty(itemConfig.picUrl))
			{
				imageAvatar.LoadImage(itemConfig.picUrl);
			}
		}

		private void OnVSClicked()
		{
			// When the pre-push popup is due, it is shown and no challenge is sent; the button
			// stays enabled, so the player can tap again.
			if (PopupPrePushRequest.IsNeedToShowPopup(true))
			{
				PopupPrePushRequest.Show();
				return;
			}

			// Disabling the button and showing "Sent!" blocks repeat sends from this row until the
			// next Init enables it again.
			buttonVs.interactable = false;
			buttonVs.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = "Sent!";
			string key = LeaderboardUserItem.CHALLENGE_DATE_PREFIX + string.Join("_", new string[2]{itemConfig.userId, itemConfig.entryId});
			// Local time is stored as the string form of DateTime.ToBinary, which long.Parse and
			// DateTime.FromBinary turn back into a DateTime.
			UnityEngine.PlayerPrefs.SetString(key, System.DateTime.Now.ToBinary().ToString());
			PhotonNetworkManager.Instance.ChallengeFriend(new string[1]{ itemConfig.userId });
		}
		
		private void ShowUserStats()
		{
			PopupStats popup = AppManager.Instance.flow.GoToPlace(AppPlace.PopupStats)
				.GetComponent<PopupStats>();
			
			// The player's own row uses the local user state directly instead of a remote load.
			if (itemConfig.userId == MainUser.Instance.GetUserState().userId)
			{
				popup.ShowStats(MainUser.Instance.GetUserState());
			}
			else
			{
				popup.LoadAndShowUserStats(itemConfig.userId);
			}
		}
	}
}
