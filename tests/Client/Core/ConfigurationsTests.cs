using System;
using System.Collections.Generic;
using System.IO;
using controls;
using Match3Engine.Data;
using Match3Engine.Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Client.Core
{
	public class ConfigurationsTests : CoreTestBase
	{
		[Fact]
		public void InitReadsTheServersConfiguration()
		{
			var json = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "configurations.json")));

			Configurations.Init(json, "checksum-1");

			Assert.Equal("checksum-1", Configurations.checksum);
			Assert.NotEmpty(Configurations.general.arenas);
			var arena = Configurations.general.arenas[0];
			Assert.Same(arena, Configurations.GetArenaById(arena.id));
			Assert.Null(Configurations.GetArenaById("no-such-arena"));
			Assert.NotNull(Configurations.logic);
			Assert.NotNull(Configurations.onboarding.logic);
			Assert.False(Configurations.isGameClientUpdateNeeded());

			// games switch between the server's logic and the tutorial's
			Configurations.SetOnboardingLogic();
			Assert.Same(Configurations.onboarding.logic, Configurations.logic);
			Configurations.SetNormalLogic();
			Assert.NotSame(Configurations.onboarding.logic, Configurations.logic);
		}

		[Fact]
		public void ArenaOverrideIsTheLastWhoseThresholdTheUserReached()
		{
			Configurations.general.trophiesForArena = new[]
			{
				new ArenaTrophiesConfig
				{
					overrides = new List<ArenaSettingsOverrides>
					{
						new ArenaSettingsOverrides { trophyThresholdMin = 0, opponentName = "first" },
						new ArenaSettingsOverrides { trophyThresholdMin = 100, opponentName = "second" },
						new ArenaSettingsOverrides { trophyThresholdMin = 500, opponentName = "third" },
					}
				},
				new ArenaTrophiesConfig()
			};
			var user = MainUser.Instance.GetUserState();
			user.trophies = 300;

			Assert.Equal("second", Configurations.GetCurrentArenaMatchRulesOverride().opponentName);

			user.currentArenaIndex = 1;
			Assert.Null(Configurations.GetCurrentArenaMatchRulesOverride());
		}

		[Fact]
		public void MastersLeagueStartsAtTheFirstStudioWithSeasonRewards()
		{
			Configurations.general.trophiesForArena = new[]
			{
				new ArenaTrophiesConfig { minTrophies = 0 },
				new ArenaTrophiesConfig { minTrophies = 3200, masterLeagueSeasonReward = new SpecialEventRewardsModel() },
				new ArenaTrophiesConfig { minTrophies = 3600, masterLeagueSeasonReward = new SpecialEventRewardsModel() },
			};

			Assert.Equal(3200, Configurations.GetMastersLeagueTrophyThreshold());
			Assert.Equal(1, Configurations.GetMastersLeagueFirstArenaIndex());
			Assert.Equal(2, Configurations.GetMastersLeagueLastArenaIndex());
			Assert.False(MainUser.IsInMastersLeague);
			MainUser.Instance.GetUserState().trophies = 3300;
			Assert.True(MainUser.IsInMastersLeague);
		}
	}
}
