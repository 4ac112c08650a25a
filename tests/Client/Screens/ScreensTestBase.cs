using System;
using System.IO;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json;
using services;
using UnityEngine;

namespace Tests.Client.Screens
{
	/// <summary>
	/// A fresh Unity stand-in world per test, the shipped logic configuration and a signed-in user state.
	/// Tests marked with NeedsMetaServer boot the real client against the meta-server stand-in (stubs/MetaServer,
	/// not written yet): once it exists, start it in UseMetaServer and drop the Skip.
	/// </summary>
	public abstract class ScreensTestBase : IDisposable
	{
		protected const string NeedsMetaServer = "needs the meta-server stand-in (stubs/MetaServer)";
		protected const string MetaServerAddress = "http://127.0.0.1:5580/";

		static readonly ConfigurationsModel ShippedConfig = JsonConvert.DeserializeObject<ConfigurationsModel>(
			File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "configurations.json")));

		protected ScreensTestBase()
		{
			PlayerLoop.Reset();
			Configurations.logic = ShippedConfig.logic;
			Configurations.general = new GeneralModel();
			MainUser.Instance.ClearOnUserStateUpdated();
			MainUser.Instance.SetUserState(new UserState { userId = "me", userName = "Me", coinBalance = 1000 });
		}

		public void Dispose()
		{
			PlayerLoop.Reset();
		}

		// Points the client at the meta-server stand-in.
		protected void UseMetaServer()
		{
			PlayerPrefs.SetString("serverAddress", MetaServerAddress);
		}

		// Starts the client as the boot scene does and runs it to the home screen (signed in on the meta server).
		protected void BootToHome()
		{
			UseMetaServer();
			PlayerLoop.Placeholder("BootManager").AddComponent<BootManager>();
			Require(PlayerLoop.RunUntil(() => AppManager.Instance != null && AppManager.Flow.IsInit && AppManager.Flow.CurrentPlace == AppPlace.Home, 6000), "client did not reach home");
		}

		protected static void Require(bool condition, string message)
		{
			Xunit.Assert.True(condition, message);
		}
	}
}
