/*
 * Shows the daily tournament leaderboard and yesterday's champion in a popup. Enter clears the
 * scroll list, starts a spinner and requests the daily tournament data from the meta game server.
 * The response callback hides the spinner, places a trophy when a tournament id is present, fills
 * the list and fills the champion panel. The isLoadingLeaderboard flag is set by ShowSpinner and
 * cleared by HideSpinner, and it blocks a second request while one is pending.
 */
using DG.Tweening;

using System;
using System.Collections.Generic;

using controls;

using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;

using network;

using Newtonsoft.Json.Linq;


using services;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using utils;

namespace ui.screens
{
	public class PopupDailyTournamentLeaderboards : PopupItem
	{
		private LeaderboardScrollList leaderboardEntriesList;
		private Transform spinner;
		/// <summary>
		/// True only between ShowSpinner and HideSpinner, so it stays false if the Spinner child is
		/// missing.
		/// </summary>
		private bool isLoadingLeaderboard;

		public PopupDailyTournamentLeaderboards()
		{
		}

		private void Awake()
		{
			appPlace = AppPlace.PopupDailyTournamentLeaderboard;
			// PopupStats must be allowed on top because clicking the champion opens it over this
			// popup.
			allowedPopupOnTop = new List<AppPlace>() { AppPlace.PopupStats };
			isDestroyed = false;

			var background = content.Find("Background");

			leaderboardEntriesList = background.Find("Panels/ScrollViewItemsList").GetComponent<LeaderboardScrollList>();
			leaderboardEntriesList.showInvitePanel = false;
			leaderboardEntriesList.TopMargin = 50f;
			leaderboardEntriesList.VerticalMargin = 10;

			isLoadingLeaderboard = false;

			// Off-screen items stay active while the list is first filled. The complete callback
			// turns auto-deactivation back on one second later.
			leaderboardEntriesList.AutoDeactivateOffScreenItems = false;

			leaderboardEntriesList.complete = () =>
			{
				// SetTarget(this) ties the delayed call to this popup, so killing tweens on this
				// target also cancels it.
				DOVirtual.DelayedCall(1f, () =>
				{
					leaderboardEntriesList.AutoDeactivateOffScreenItems = true;
					leaderboardEntriesList.DeactivateOffScreenItems();
				}).SetTarget(this);
			};

			spinner = background.Find("Panels/Spinner");
			spinner.gameObject.SetActive(false);

			// The champion panel starts in its no-winner state and switches only when a response
			// carries a daily winner.
			content.Find("YesterdaysChampion/HaveWinner").gameObject.SetActive(false);
			content.Find("YesterdaysChampion/NoWinner").gameObject.SetActive(true);
		}

		public override Tween Enter()
		{
			UpdateUsersList();

			return base.Enter();
		}

		private void UpdateUsersList()
		{
			// Guards against repeated Enter calls starting parallel requests that would each
			// refill the list.
			if (isLoadingLeaderboard)
			{
				return;
			}

			leaderboardEntriesList.Clear();

			ShowSpinner();

			MetaGameServerManager.Instance.GetLeaderboardData(WeeklyLeaderboardTab.DailyTournament, 0, OnLeaderboardDataReceived);
		}

		private void ShowSpinner()
		{
			if (spinner != null)
			{
				isLoadingLeaderboard = true;
				spinner.gameObject.SetActive(true);
				// Rotates by -360 degrees over 2 seconds with linear easing and endless
				// incremental loops, so it keeps turning until DOKill in HideSpinner stops it.
				spinner.transform.DORotate(new Vector3(0f, 0f, -360f), 2f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
			}
		}

		private void HideSpinner()
		{
			if (spinner != null)
			{
				isLoadingLeaderboard = false;
				spinner.gameObject.SetActive(false);
				spinner.transform.DOKill();
			}
		}

		private void OnLeaderboardDataReceived(MetaGameNetworkResponse response)
		{
			// The response can arrive after the popup is gone, so the callback returns without
			// touching any UI.
			if (isDestroyed)
			{
				return;
			}

			if (response.isSuccessful)
			{
				HideSpinner();

				// The check covers both a missing key, where the indexer gives null, and an
				// explicit JSON null.
				if (response.responseData["tournamentModelId"] != null && response.responseData["tournamentModelId"].Type != JTokenType.Null)
				{
					var tournamentModelId = response.responseData["tournamentModelId"].ToString();

					var currentTournament = Configurations.general.tournaments.Find((tournament) => tournament.id == tournamentModelId);

					SpecialEventTrophy.CreateTrophy(currentTournament.prizes.cupType, content.Find("TitleTrophyPosition"));
				}

				var entries = response.responseData["leaderboardData"].ToObject<List<LeaderboardDailyTournamentModel>>();

				var myUserId = MainUser.Instance.GetUserState().userId;

				// The server's list may not include the local user. For example, with 50 entries
				// and the user absent, userEntry is appended as the 51st row at the end.
				var amIInTheList = entries.Exists((entry) => string.Equals(entry.userId, myUserId));

				if (!amIInTheList)
				{
					var myEntry = response.responseData["userEntry"].ToObject<LeaderboardDailyTournamentModel>();
					entries.Add(myEntry);
				}

				leaderboardEntriesList.UpdateList(entries, WeeklyLeaderboardTab.DailyTournament);

				//show daily winner
				if (response.responseData["dailyWinner"] != null && response.responseData["dailyWinner"].Type != JTokenType.Null)
				{
					content.Find("YesterdaysChampion/HaveWinner").gameObject.SetActive(true);
					content.Find("YesterdaysChampion/NoWinner").gameObject.SetActive(false);

					var winnerIndicator = content.Find("YesterdaysChampion/HaveWinner");

					var winner = response.responseData["dailyWinner"].ToObject<LeaderboardDailyTournamentModel>();

					winnerIndicator.Find("TextName").GetComponent<MMText>().text = winner.userName;
					winnerIndicator.Find("TextTeam").GetComponent<MMText>().text = winner.teamName;
					winnerIndicator.Find("ScoreContainer/Score/TextScore").GetComponent<TMPro.TMP_Text>().text = winner.wins.ToString();

					var winnerTournament = Configurations.general.tournaments.Find((tournament) => tournament.id == winner.tournamentId);

					SpecialEventTrophy.CreateTrophy(winnerTournament.prizes.cupType, winnerIndicator.Find("ScoreContainer/TrophyPosition"));

					ImageLoader playerAvatarImageLoader = winnerIndicator.Find("PlayerAvatar").GetComponent<ImageLoader>();

					if (string.IsNullOrEmpty(winner.pictureUrl))
					{
						playerAvatarImageLoader.SetToDefault();
					}
					else
					{
						playerAvatarImageLoader.LoadImage(winner.pictureUrl, false);
					}

					winnerIndicator.Find("Flag/Country").GetComponent<Image>().sprite = CountrySprites.GetSprite(winner.country);

					//Clicking the winner opens the player's profile
					winnerIndicator.GetComponent<Button>().onClick.AddListener(() =>
					{
						ui.profile.PopupStats popupStats = AppManager.Instance.flow.GoToPlace(AppPlace.PopupStats).GetComponent<ui.profile.PopupStats>();

						if (winner.userId == MainUser.Instance.GetUserState().userId)
						{
							popupStats.ShowStats(MainUser.Instance.GetUserState(), false);
						}
						else
						{
							popupStats.LoadAndShowUserStats(winner.userId, false);
						}
					});
				}
			}
			else
			{
				// On failure only the spinner is hidden, and the list stays empty from the earlier
				// Clear.
				HideSpinner();
			}
		}
	}
}
