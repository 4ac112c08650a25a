using System;
using System.Collections.Generic;
using System.IO;
using Match3Engine.Models;
using controls;
using Newtonsoft.Json;
using services;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;
using Xunit;

namespace Tests.Client.Core
{
	public class AppFlowTests : CoreTestBase
	{
		// a popup that lets the card raffle open on top of it
		public class HostPopup : PopupItem
		{
			void Awake()
			{
				appPlace = AppPlace.PopupFreeStuff;
				allowedPopupOnTop = new List<AppPlace> { AppPlace.PopupCardRaffle };
			}
		}

		public class PlainPopup : PopupItem
		{
			void Awake()
			{
				appPlace = AppPlace.PopupCardRaffle;
			}
		}

		readonly List<string> placeChanges = new List<string>();

		public AppFlowTests()
		{
			PlayerLoop.PrefabLoaded = UnityPlayer.Player.OnPrefabLoaded;
			// the test's popups in place of the scripts the two prefabs hold
			GameObject freeStuff = Resources.Load<GameObject>(PrefabManager.GetPath(AppPlace.PopupFreeStuff.GetPrefabType()));
			GameObject raffle = Resources.Load<GameObject>(PrefabManager.GetPath(AppPlace.PopupCardRaffle.GetPrefabType()));
			UnityEngine.Object.DestroyImmediate(freeStuff.GetComponent<MenuItem>());
			UnityEngine.Object.DestroyImmediate(raffle.GetComponent<MenuItem>());
			freeStuff.AddComponent<HostPopup>();
			raffle.AddComponent<PlainPopup>();
			JsonConvert.PopulateObject(@"{ ""onboardingPhase"": 100, ""purchasedSkins"": [], ""skinParts"": {}, ""friendsData"": [], ""cups"": [],
				""specialOffers"": [], ""pendingServerMessages"": [], ""stats"": {}, ""oldUserUpdateTime"": -1000000 }", MainUser.Instance.GetUserState());
			// the shipped arenas and the other parts of the server's general configuration the menus read when they start
			Configurations.general = JsonConvert.DeserializeObject<ConfigurationsModel>(
				File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "configurations.json"))).general;
			JsonConvert.PopulateObject(@"{
				""store"": { ""piggies"": [], ""coins"": [], ""specialOffers"": [], ""spinPacks"": [] },
				""chestTiers"": [], ""skins"": [], ""cups"": {}, ""dailyOutfitSequence"": [],
				""dailyModeSequence"": [""mode""], ""gameModes"": [{ ""id"": ""mode"" }],
				""trophiesForArena"": [{ ""arenaId"": ""classic"" }, { ""arenaId"": ""CandyWorldBoard"", ""minTrophies"": 3200, ""masterLeagueSeasonReward"": {} }],
				""tournaments"": [{ ""id"": ""daily"", ""prizes"": {} }, { ""id"": ""weekend"", ""prizes"": {} }],
				""dailyTournamentSequence"": [""daily""], ""weekendTournamentSequence"": [""weekend""]
			}", Configurations.general);
			Configurations.general.arenas[0].prefabName = PrefabTypes.Studios.AcademyRoom.ToString();
			Resources.Load<GameObject>(PrefabManager.GetPath(PrefabTypes.Studios.AcademyRoom)).AddComponent<StudioSetItem>();
			PurchaseHandler.Create(initialized => { });
			// the main scene: the scrolled menus and the root with the AppManager
			var scaffold = PlayerLoop.Placeholder("Scaffold");
			scaffold.GetComponentInChildren<ScrollRect>().content = (RectTransform)scaffold.transform.Find("Viewport/Content");
			PlayerLoop.Placeholder("AppManager").AddComponent<AppManager>();
			Assert.True(PlayerLoop.RunUntil(() => AppManager.Instance != null && AppManager.Flow.IsInit, 120), "the menus did not start");
			PlayerLoop.RunFrames(60);
			AppManager.Flow.PlaceChanged += (now, before) => placeChanges.Add(before + ">" + now);
		}

		[Fact]
		public void PopupsStackWhereAllowedAndBackReturnsDownTheStack()
		{
			Assert.Equal(AppPlace.Home, AppManager.Flow.CurrentPlace);

			var host = AppManager.Flow.GoToPlace(AppPlace.PopupFreeStuff).GetComponent<HostPopup>();
			AppManager.Flow.GoToPlace(AppPlace.PopupCardRaffle);
			PlayerLoop.RunFrames(30);
			Assert.Equal(AppPlace.PopupCardRaffle, AppManager.Flow.CurrentPlace);
			Assert.Equal(2, AppManager.Flow.Popups.Count);
			Assert.True(AppManager.Flow.IsInStack(AppPlace.PopupFreeStuff));

			AppManager.Flow.GoToBack();
			PlayerLoop.RunFrames(30);
			Assert.Equal(AppPlace.PopupFreeStuff, AppManager.Flow.CurrentPlace);
			Assert.Same(host, AppManager.Flow.Popup);

			AppManager.Flow.ClosePopup();
			PlayerLoop.RunFrames(30);
			Assert.Equal(AppPlace.Home, AppManager.Flow.CurrentPlace);
			Assert.False(AppManager.Flow.IsPopupActive);
			Assert.Equal(new[] { "Home>PopupFreeStuff", "PopupFreeStuff>PopupCardRaffle", "PopupCardRaffle>PopupFreeStuff", "PopupFreeStuff>Home" }, placeChanges);
		}

		[Fact]
		public void PopupNotAllowedOnTopReplacesTheOpenOne()
		{
			var raffle = AppManager.Flow.GoToPlace(AppPlace.PopupCardRaffle);
			AppManager.Flow.GoToPlace(AppPlace.PopupFreeStuff);
			PlayerLoop.RunFrames(30);

			Assert.Single(AppManager.Flow.Popups);
			Assert.Equal(AppPlace.PopupFreeStuff, AppManager.Flow.CurrentPlace);
			Assert.True(raffle == null);
		}
	}
}
