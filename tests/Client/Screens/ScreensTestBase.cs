using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using MetaServer;
using Newtonsoft.Json;
using services;
using UnityEngine;
using UnityPlayer;
using utils;

namespace Tests.Client.Screens
{
	/// <summary>
	/// A fresh Unity stand-in world per test, the shipped logic configuration, a signed-in user state and the
	/// meta-server stand-in (stubs/MetaServer) that the client is pointed at.
	/// </summary>
	public abstract class ScreensTestBase : IDisposable
	{
		static readonly ConfigurationsModel ShippedConfig = JsonConvert.DeserializeObject<ConfigurationsModel>(
			File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "configurations.json")));

		protected readonly MetaGameServer Server = new MetaGameServer();

		protected ScreensTestBase()
		{
			PlayerLoop.Reset();
			var w = new StreamWriter("/tmp/srvtests/" + GetType().Name + System.Environment.TickCount64 + ".log") { AutoFlush = true }; Console.SetOut(w); //DEBUG
			Server.Start();
			PlayerPrefs.SetString("serverAddress", Server.Address);
			Configurations.logic = ShippedConfig.logic;
			Configurations.general = new GeneralModel();
			MainUser.Instance.ClearOnUserStateUpdated();
			MainUser.Instance.SetUserState(new UserState { userId = "me", userName = "Me", coinBalance = 1000 });
		}

		public void Dispose()
		{
			PlayerLoop.Reset();
			Server.Stop();
		}

		// Runs frames until done() holds, giving the server's answers real time (a millisecond a frame).
		protected static bool RunUntil(Func<bool> done, int maxFrames)
		{
			return PlayerLoop.RunUntil(() => { Thread.Sleep(1); return done(); }, maxFrames);
		}

		// What the place's prefab holds: the place's own component
		protected static void Prefab<T>(AppPlace place) where T : Component
		{
			Resources.Load<GameObject>(PrefabManager.GetPath(place.GetPrefabType())).AddComponent<T>();
		}

		// Starts the client on that device as the boot scene does (the host's main scene objects included), goes on as a guest and runs it to the home screen.
		protected void BootToHome()
		{
			// a device whose user finished the onboarding
			PlayerPrefs.SetString("deviceID", "test-device");
			Server.Game.Handle("user/authenticate", new Dictionary<string, string> { ["deviceID"] = "test-device" });
			Server.Game.Users.Single().onboardingPhase = 4;
			Transform boot = PlayerLoop.Placeholder(Player.BootObjectName).AddComponent<BootManager>().transform;
			// the host runs the frames: it brings in the main scene's objects when the boot loads that scene
			Player.RunFrames(1);
			Xunit.Assert.True(RunUntil(() => boot.Find("BootUI/Connection").localScale == Vector3.one, 3000), "no sign-in choice");
			boot.Find("BootUI/Connection/ProceedAsGuessButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Xunit.Assert.True(RunUntil(() => AppManager.Instance != null && AppManager.Flow.IsInit && AppManager.Flow.CurrentPlace == AppPlace.Home, 6000), "client did not reach home");
		}
	}
}
