using System;
using System.Reflection;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using UnityEngine;

namespace Tests.Client.Core
{
	/// <summary>A fresh Unity stand-in world, an empty general configuration and a signed-in user per test.</summary>
	public abstract class CoreTestBase : IDisposable
	{
		protected CoreTestBase()
		{
			PlayerLoop.Reset();
			// no test talks to the real meta server: nothing listens here
			PlayerPrefs.SetString("serverAddress", "http://127.0.0.1:9/");
			ForgetEarlierTests();
			Configurations.general = new GeneralModel();
			MainUser.Instance.SetUserState(new UserState { userId = "me", userName = "Me", coinBalance = 100, trophies = 10 });
		}

		// What outlives a test world in the client's statics: the user's listeners (the screens that listened are gone),
		// the last time-up's time (the clock starts at 0 again) and the network client, with its events, room and connection
		internal static void ForgetEarlierTests()
		{
			MainUser.Instance.ClearOnUserStateUpdated();
			view.effects.OnScreenEffects.LastTimeUp = 0f;
			PhotonNetworkManager.ClearEvents();
			PhotonNetworkManager.Instance.Disconnect();
			PhotonNetworkManager.Instance.Service();
			// a new network client: the old one's tournament, matchmaking and reconnect fields stay with it
			typeof(PhotonNetworkManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			PhotonNetworkManager.RelayEvents = true;
			PhotonNetworkManager.ClearEventsBuffer();
		}

		public virtual void Dispose()
		{
			PlayerLoop.Reset();
		}
	}
}
