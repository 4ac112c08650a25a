using System;
using System.Collections.Generic;
using System.IO;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json.Linq;
using UnityEngine;
using utils;

namespace Tests.Client.Match
{
	/// <summary>
	/// A fresh Unity stand-in world per test with the shipped configuration loaded as the client loads it and a
	/// signed-in user past the onboarding. A match starts as the app starts it; the test supplies what the scenes and
	/// prefabs would hold (board cells, checker tiles, move lights, animation timings, the menus' scroll room).
	/// </summary>
	public abstract class MatchTestBase : IDisposable
	{
		protected const int BoardSize = 7;

		protected MatchTestBase()
		{
			PlayerLoop.Reset();
			// no match test talks to a meta server: nothing listens here
			PlayerPrefs.SetString("serverAddress", "http://127.0.0.1:9/");
			var config = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "configurations.json")));
			Configurations.Init(config, "test");
			Configurations.general.skins = new List<SkinModel> { new SkinModel { id = "koala-80s", character = "koala", spine = "80s" } };
			Tests.Client.Core.CoreTestBase.ForgetEarlierTests();
			MainUser.Instance.SetUserState(new UserState { userId = "me", userName = "Me", skinId = "koala-80s", onboardingPhase = 4 });
			MainUser.Instance.practiceState = new UserState { userId = "bot", userName = "Bot", skinId = "koala-80s" };
		}

		public void Dispose()
		{
			PlayerLoop.Reset();
		}

		protected static ArenaItemConfig Arena(int turns, int secondsPerTurn)
		{
			return new ArenaItemConfig
			{
				id = "classic",
				name = "Classic",
				matchRules = new MatchRulesModel { id = "classic", turnsPerGame = turns, timePerTurn = secondsPerTurn }
			};
		}

		// A match of the local user (left) against the bot (right)
		protected static Match3GameData BotMatch(ArenaItemConfig arena, int seed)
		{
			var data = new Match3GameData { MatchType = Match3Engine.Data.MatchType.Training, Seed = seed, ShowSettings = arena };
			data.AddPlayer(MainUser.Instance.GetUserState(), SpecialAbilityType.Magic, new Dictionary<BoardAbilityType, int>());
			data.AddPlayer(MainUser.Instance.practiceState, SpecialAbilityType.Magic, new Dictionary<BoardAbilityType, int>());
			return data;
		}

		// The cells of the game board scene: a grid, one cell per board position
		protected static void LayOutBoardCells()
		{
			for (int y = 0; y < BoardSize; y++)
			{
				for (int x = 0; x < BoardSize; x++)
				{
					var cell = PlayerLoop.Placeholder("Cell").AddComponent<view.CellView>();
					cell.transform.position = new Vector3(x, -y);
				}
			}
		}

		// The checker rows of the board background prefab: two tiles each, that the background repeats across the board
		protected static void PrepareBackgroundPrefab()
		{
			Transform background = Resources.Load<GameObject>(PrefabManager.GetPath(PrefabTypes.Composition.BackgroundUnder)).transform;
			foreach (string row in new[] { "Row", "RowAlternate" })
			{
				for (int i = 0; i < 2; i++)
				{
					new GameObject("Tile").transform.SetParent(background.Find("Checkers/" + row), false);
				}
			}
		}

		// The in-game UI prefab's move lights: one per move of a turn, on each player's side
		protected static void PrepareGameUIPrefab()
		{
			Transform gameUI = Resources.Load<GameObject>(PrefabManager.GetPath(PrefabTypes.Composition.GameUI)).transform;
			foreach (string side in new[] { "PlayerLeft", "PlayerRight" })
			{
				gameUI.Find(side + "/Moves/Move0");
				gameUI.Find(side + "/Moves/Move1");
			}
		}

		// The animation timings that the effects' prefabs hold (seconds)
		protected static void PrepareSequenceParamsPrefabs()
		{
			foreach (string variant in new[] { "RoundStart_TwoLinesLongParticles", "RoundStart_TwoLinesLong", "RoundStart_TwoLinesShort" })
			{
				SequenceParams(Resources.Load<GameObject>("Prefabs/SequenceParams/" + variant).AddComponent<AnimationSequenceParams>(),
					("back PS start", 0f), ("back PS stop", 1f), ("move refill show", 0.5f), ("move refill show interval", 0.05f),
					("move refill move", 1f), ("move refill move interval", 0.05f), ("move positions offset ratio", 1f), ("wait for turn start", 2f), ("cleanup", 3f));
			}
			Transform gameUI = Resources.Load<GameObject>(PrefabManager.GetPath(PrefabTypes.Composition.GameUI)).transform;
			Transform timer = gameUI.Find("TopPanel/Timer");
			SequenceParams(timer.Find("TimeUp").GetComponent<UIEffectTimeUp>().animationParamsPrefab,
				("fade in", 1f), ("fade out", 0f), ("scale 1", 1.5f), ("scale 2", 1f));
		}

		static void SequenceParams(AnimationSequenceParams prefab, params (string name, float value)[] steps)
		{
			prefab.animationParams = new TweenParams[steps.Length];
			for (int i = 0; i < steps.Length; i++)
			{
				prefab.animationParams[i] = new TweenParams { name = steps[i].name, start = 0.1f * i, duration = 0.2f, floatValue = steps[i].value };
			}
		}

		// Starts the match as the app does (the game section builds it) and runs it until built
		protected static GameClientSide BuildMatch(Match3GameData data)
		{
			PrepareBackgroundPrefab();
			PrepareSequenceParamsPrefabs();
			PrepareGameUIPrefab();
			LayOutBoardCells();
			view.GameBuilder.targetTransform = PlayerLoop.Placeholder("GameSection").transform;
			var rooms = PlayerLoop.Placeholder("Scaffold").transform.Find("Rooms").GetComponent<UnityEngine.UI.ScrollRect>();
			rooms.content = (RectTransform)rooms.transform.Find("Content");
			PlayerLoop.Placeholder("AppManager").AddComponent<AppManager>();
			PlayerLoop.RunFrames(1);
			GameClientSide game = null;
			Match3Game.gameReady += () => game = AppManager.Instance.activeGame.game;
			AppManager.Instance.StartGame(data);
			Xunit.Assert.True(PlayerLoop.RunUntil(() => game != null, 600), "match was not built");
			return game;
		}
	}
}
