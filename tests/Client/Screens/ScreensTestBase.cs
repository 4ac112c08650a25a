using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using controls;
using Match3Engine;
using Match3Engine.Models;
using MetaServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using services;
using Tests.Client.Core;
using UnityEngine;
using UnityPlayer;
using utils;

namespace Tests.Client.Screens
{
	/// <summary>
	/// The core test world with the shipped logic configuration, the host's prefab content and the meta-server
	/// stand-in (stubs/MetaServer) that the client is pointed at.
	/// </summary>
	public abstract class ScreensTestBase : CoreTestBase
	{
		static readonly ConfigurationsModel ShippedConfig = JsonConvert.DeserializeObject<ConfigurationsModel>(
			File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "configurations.json")));

		protected readonly MetaGameServer Server = new MetaGameServer();
		// The fields that name this device's user (signed up on the server, past the onboarding) in a request
		protected readonly Dictionary<string, string> Me;

		protected ScreensTestBase()
		{
			PlayerLoop.PrefabLoaded = Player.OnPrefabLoaded;
			Configurations.logic = ShippedConfig.logic;
			Server.Start();
			PlayerPrefs.SetString("serverAddress", Server.Address);
			PlayerPrefs.SetString("deviceID", "test-device");
			Me = SignUp("test-device");
			Server.Game.Users.Single().onboardingPhase = 4;
		}

		public override void Dispose()
		{
			base.Dispose();
			Server.Stop();
		}

		// Runs frames until done() holds, giving the server's answers real time (a millisecond a frame).
		protected static bool RunUntil(Func<bool> done, int maxFrames)
		{
			return PlayerLoop.RunUntil(() => { Thread.Sleep(1); return done(); }, maxFrames);
		}

		// On the user's turn, the user swaps the first possible move on the board.
		protected static void SwapOnTheUsersTurn(GameClientSide game)
		{
			if (game.State == GameClientState.WaitingPlayerInput && game.CurrentPlayer == game.LocalPlayer)
			{
				PossibleMoveModel move = BoardAnalyzer.GetPossibleMoves(game.Logic.Board).First();
				game.OnBoardPlayerSwapped(move.a, move.b);
			}
		}

		// A device's first start on the server: the fields that name its user in a request
		protected Dictionary<string, string> SignUp(string deviceID)
		{
			JObject answer = Server.Game.Handle("user/authenticate", new Dictionary<string, string> { ["deviceID"] = deviceID });
			return new Dictionary<string, string> { ["userId"] = (string)answer["userState"]["userId"], ["userToken"] = (string)answer["data"]["userToken"] };
		}

		// The prefab of a place, for the test to give it what the real one holds
		protected static Transform Prefab(AppPlace place)
		{
			return Resources.Load<GameObject>(PrefabManager.GetPath(place.GetPrefabType())).transform;
		}

		// Starts the client on this device as the boot scene does, goes on as a guest and runs it to the home screen.
		protected static void BootToHome()
		{
			Transform boot = PlayerLoop.Placeholder(Player.BootObjectName).AddComponent<BootManager>().transform;
			// the host runs the frames: it brings in the main scene's objects when the boot loads that scene
			Player.RunFrames(1);
			Xunit.Assert.True(RunUntil(() => boot.Find("BootUI/Connection").localScale == Vector3.one, 3000), "no sign-in choice");
			boot.Find("BootUI/Connection/ProceedAsGuessButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Xunit.Assert.True(RunUntil(() => AppManager.Instance != null && AppManager.Flow.IsInit && AppManager.Flow.CurrentPlace == AppPlace.Home, 6000), "client did not reach home");
		}
	}
}
