using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Client.Core
{
	public class PhotonNetworkManagerTests : CoreTestBase
	{
		readonly PhotonNetworkManager photon = PhotonNetworkManager.Instance;

		public PhotonNetworkManagerTests()
		{
			PhotonNetworkManager.RelayEvents = true;
			PhotonNetworkManager.ClearEventsBuffer();
			photon.Disconnect();
			Serve(() => photon.State == ClientState.Disconnected || photon.State == ClientState.Uninitialized);
		}

		void Serve(Func<bool> done)
		{
			for (int i = 0; i < 100 && !done(); i++)
			{
				photon.Service();
			}
			Assert.True(done());
		}

		static EventData Event(byte code, object content)
		{
			var photonEvent = new EventData { Code = code };
			photonEvent[ParameterCode.CustomEventContent] = JsonConvert.SerializeObject(content);
			return photonEvent;
		}

		[Fact]
		public void GameEventsWaitWhileRelayIsOff()
		{
			var bundles = new List<string>();
			int matchesFound = 0;
			PhotonNetworkManager.onBundle += bundle => bundles.Add(bundle.gameStateHash);
			PhotonNetworkManager.onMatchFound += () => matchesFound++;

			PhotonNetworkManager.RelayEvents = false;
			photon.OnEvent(Event(PhotonNetworkManager.EV_BUNDLE, new NetworkActionBundleModel { gameStateHash = "h1" }));
			photon.OnEvent(Event(PhotonNetworkManager.EV_MATCH_FOUND, null));
			photon.Service();
			Assert.Empty(bundles);
			Assert.Equal(1, matchesFound);

			PhotonNetworkManager.RelayEvents = true;
			photon.Service();
			Assert.Equal(new[] { "h1" }, bundles);

			// held events can be dropped
			PhotonNetworkManager.RelayEvents = false;
			photon.OnEvent(Event(PhotonNetworkManager.EV_BUNDLE, new NetworkActionBundleModel { gameStateHash = "h2" }));
			PhotonNetworkManager.ClearEventsBuffer();
			PhotonNetworkManager.RelayEvents = true;
			photon.Service();
			Assert.Equal(new[] { "h1" }, bundles);
		}
	}
}
