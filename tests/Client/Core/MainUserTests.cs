using System;
using System.Collections.Generic;
using System.Linq;
using controls;
using core;
using Match3Engine.Data;
using Match3Engine.Models;
using network;
using UnityEngine;
using Xunit;

namespace Tests.Client.Core
{
	public class MainUserTests : CoreTestBase
	{
		const string FullResponse = @"{""success"":true,""serverTime"":1000,""data"":{""userToken"":""token-1""},
			""userState"":{""userId"":""u1"",""userName"":""Ann"",""coinBalance"":50,""pendingServerMessages"":[
				{""type"":""PendingBoosterUnlockedMessage"",""id"":""m1"",""booster"":""Nuke""},
				{""type"":""PendingStudioUnlockedMessage"",""id"":""m2"",""newStudioIndex"":2},
				{""id"":""m3""}]},
			""userStateScope"":""Full""}";

		[Fact]
		public void ServerResponseSetsTheUserStateAndRaisesTheUpdate()
		{
			MainUser.Instance.SetUserState(null);
			UserState oldState = null, newState = null;
			MainUser.Instance.onUserStateUpdated += (before, after) => { oldState = before; newState = after; };
			var server = MetaGameServerManager.Instance;

			server.ProcessMetaResponse(server.DeserializeResponse(FullResponse));

			Assert.Null(oldState);
			Assert.Same(MainUser.Instance.GetUserState(), newState);
			Assert.Equal("Ann", newState.userName);
			Assert.Equal(50, newState.coinBalance);
			Assert.Equal(1000, server.EstimatedServerTime);
			Assert.Equal("u1", RemoteUserCredentials.GetFromLocalStorage().userId);
			Assert.Equal("token-1", RemoteUserCredentials.GetFromLocalStorage().userToken);

			// pending messages come as the classes their "type" names, split between booster select and home
			var boosterMessage = Assert.IsType<PendingBoosterUnlockedMessage>(Assert.Single(MainUser.Instance.BoosterSelectPendningMessages()));
			Assert.Equal(SpecialAbilityType.Nuke, boosterMessage.booster);
			var home = MainUser.Instance.HomeScreenPendningMessages();
			Assert.Equal(new[] { "m2", "m3" }, home.Select(m => m.id));
			Assert.IsType<PendingStudioUnlockedMessage>(home[0]);
			Assert.Equal(typeof(PendingServerMessage), home[1].GetType());
		}

		[Fact]
		public void ScopedResponseUpdatesOnlyTheScopesFields()
		{
			Configurations.general.userStateScopes = new Dictionary<UserStateScope, string[]> { { UserStateScope.MatchEnd, new[] { "coinBalance", "trophies" } } };
			Configurations.general.userStateBaseFields = new[] { "userId" };
			var mine = MainUser.Instance.GetUserState();
			int updates = 0;
			MainUser.Instance.onUserStateUpdated += (before, after) => updates++;
			var server = MetaGameServerManager.Instance;

			server.ProcessMetaResponse(server.DeserializeResponse(
				@"{""success"":true,""userStateScope"":""MatchEnd"",""userState"":{""userId"":""me"",""userName"":""Other"",""coinBalance"":70,""trophies"":40,""skinId"":""x""}}"));

			Assert.Same(mine, MainUser.Instance.GetUserState());
			Assert.Equal(1, updates);
			Assert.Equal(70, mine.coinBalance);
			Assert.Equal(40, mine.trophies);
			Assert.Equal("Me", mine.userName);
			Assert.Null(mine.skinId);
		}

		[Fact]
		public void RequestToAnUnreachableServerAnswersConnectionFailure()
		{
			MetaGameNetworkResponse answer = null;

			MetaGameServerManager.Instance.RefreshUserState(response => answer = response);

			for (int frame = 0; frame < 500 && answer == null; frame++)
			{
				PlayerLoop.RunFrame();
				System.Threading.Thread.Sleep(2);
			}
			Assert.NotNull(answer);
			Assert.False(answer.isSuccessful);
			Assert.Equal("connection_failure", answer.failureReason);
			Assert.Equal("Me", MainUser.Instance.GetUserState().userName);
		}
	}
}
