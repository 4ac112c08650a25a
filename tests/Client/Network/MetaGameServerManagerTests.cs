using System;
using System.Linq;
using System.Threading;
using controls;
using core;
using MetaServer;
using network;
using UnityEngine;
using Xunit;

namespace Tests.Client.Network
{
	public class MetaGameServerManagerTests : IDisposable
	{
		private readonly MetaGameServer server = new MetaGameServer();

		public MetaGameServerManagerTests()
		{
			PlayerLoop.Reset();
			server.Start();
			PlayerPrefs.SetString("serverAddress", server.Address);
			MainUser.Instance.deviceID = "test-device";
			Tests.Client.Core.CoreTestBase.ForgetEarlierTests();
		}

		public void Dispose()
		{
			server.Stop();
		}

		// Sends a request and runs frames (giving the network real time) until its callback has the answer.
		private static MetaGameNetworkResponse Answer(Action<Action<MetaGameNetworkResponse>> send)
		{
			MetaGameNetworkResponse response = null;
			send(r => response = r);
			PlayerLoop.RunUntil(() => { Thread.Sleep(1); return response != null; }, 5000);
			return response;
		}

		[Fact]
		public void AnAuthenticatedUserIsRenamedThroughTheServer()
		{
			MetaGameNetworkResponse auth = Answer(callback => MetaGameServerManager.Instance.Authenticate(MainUser.Instance.deviceID, null, callback));
			Assert.True(auth.isSuccessful);
			Assert.NotNull(auth.responseData["gameConfig"]["logic"]);
			string userId = MainUser.Instance.GetUserState().userId;
			Assert.Equal(userId, RemoteUserCredentials.GetFromLocalStorage().userId);

			MetaGameNetworkResponse renamed = Answer(callback => MetaGameServerManager.Instance.SetUserName("Bob", callback));
			Assert.True(renamed.isSuccessful);
			Assert.Equal(userId, MainUser.Instance.GetUserState().userId);
			Assert.Equal("Bob", MainUser.Instance.GetUserState().userName);
			Assert.Equal("Bob", server.Game.Users.Single().userName);
		}

		[Fact]
		public void AServerErrorReachesTheCallbackAsAFailure()
		{
			MetaGameNetworkResponse response = Answer(callback => MetaGameServerManager.Instance.RefreshUserState(callback));

			Assert.False(response.isSuccessful);
			Assert.Equal("unknown_user", response.failureReason);
			Assert.Null(response.userState);
		}

		[Fact]
		public void AQueuedRequestAfterOneWithNoAnswerIsStillSent()
		{
			PlayerPrefs.SetString("serverAddress", "http://127.0.0.1:9/");   // nothing listens: no response
			MetaGameNetworkResponse first = null, second = null;
			MetaGameServerManager.Instance.SetAdvertisingId("ad-1", r => first = r);
			MetaGameServerManager.Instance.SetAdvertisingId("ad-2", r => second = r);
			PlayerLoop.RunUntil(() => { Thread.Sleep(1); return second != null; }, 5000);
			Assert.Equal("connection_failure", first.failureReason);
			Assert.Equal("connection_failure", second?.failureReason);
		}
	}
}
