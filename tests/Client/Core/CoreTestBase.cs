using System;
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
			PhotonNetworkManager.ClearEvents();
			Configurations.general = new GeneralModel();
			MainUser.Instance.ClearOnUserStateUpdated();
			MainUser.Instance.SetUserState(new UserState { userId = "me", userName = "Me", coinBalance = 100, trophies = 10 });
		}

		public virtual void Dispose()
		{
			PlayerLoop.Reset();
		}
	}
}
