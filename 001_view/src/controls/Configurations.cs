/*
 * Holds the game's compile-time dev flags, client version numbers and the parsed configuration in
 * static fields. Init must run before any getter, because most of them read the general model it
 * fills and fail on a null reference otherwise. Init loads the onboarding config from a bundled
 * resource and, when a server config is given, stores its logic, general and AI parts and
 * initialises the game engine and AI analyzer with them. The remaining methods switch the engine
 * between normal and onboarding logic or look up arenas, skins, chest tiers and sale state.
 */
using Match3Engine;
using Match3Engine.AI;
using Match3Engine.Data;
using Match3Engine.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using onboarding;
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Match3Engine.Data;
using UnityEngine;

namespace controls
{

    /// <summary>
    /// Hardcoded configurations for the game.
    /// Contains additional dev flags for easier debugging, testing and iterating.
    /// </summary>
    public class Configurations
    {

        // ---------------------
        // CONFIGURATION FLAGS
        // ---------------------

        public const bool DEVELOPMENT = false;

        public const bool DEVELOPMENT_LOCAL_CONFIG = false;

        public const bool DEVELOPMENT_IGNORE_ONBOARDING = false;
        private static Dictionary<DEVELOPMENT_FLAG, bool> devFlags;
        public static bool ENABLED(DEVELOPMENT_FLAG flag)
        {
            var devFlagEnabled = false;

            if (devFlagEnabled)
            {
                Debug.LogError("DEV FLAG ENABLED: " + flag);
            }

            return devFlagEnabled;
        }
        public const bool DEVELOPMENT_RESET_PLAYER_PREFS = false;

        public const bool DEVELOPMENT_IGNORE_FIRST_ROUND_EVER = false;

        public const bool DEVELOPMENT_IGNORE_SPIN = false;

        public const bool DEVELOPMENT_IGNORE_SOUND = false;

        public const bool DEVELOPMENT_HTTP_LOG = false;

        public const bool DEVELOPMENT_WRITE_ENGINE_LOG_TO_FILE = false;

        public const bool DEVELOPMENT_DEBUG_KEYS_ENABLED = true;

        public const bool DEVELOPMENT_USE_LOCAL_ASSETS = true;


        public const bool PRODUCTION_TEST_MODE = false;



        public static float currentGameVersion = 2.3f;
        public static float minorGameVersion = 2.303f;

        public static GeneralModel general;
        public static LogicModel logic;
        public static AIModel ai;

        public static Action loaded;

        public static OnboardingModel onboarding;
        public static String checksum;

        private static LogicModel normalLogic;
        private static LogicModel onboardingLogic;

        /// <summary>
        /// When configJson is null, only onboarding is loaded; logic, general, ai and checksum keep
        /// their earlier values, and GameLogic and AIAnalyzer are not initialised here.
        /// </summary>
        public static void Init(JObject configJson, String configChecksum)
        {

            ConfigurationsModel serverConfig = null;

            if (configJson != null)
            {
                serverConfig = configJson.ToObject<ConfigurationsModel>();
            }

            var onboardingConfigRaw = Resources.Load<TextAsset>("config/Onboarding").text;
            onboarding = JsonConvert.DeserializeObject<OnboardingModel>(onboardingConfigRaw);

            // Fix-fill spawning is always switched off for onboarding, whatever the bundled file
            // says.
            onboarding.logic.spawnEngine.isFixFill = false;

            if (serverConfig != null)
            {
                logic = normalLogic = serverConfig.logic;
                general = serverConfig.general;
                ai = serverConfig.ai;
                checksum = configChecksum;

                // The engine and analyzer get the same models that are stored above, so the static
                // fields and engine state agree after Init.
                GameLogic.Init(serverConfig.logic);
                AIAnalyzer.Init(serverConfig.ai);
            }

        }

        public static Boolean isGameClientUpdateNeeded()
        {
            // For example, with minimalClientVersion 2.31, 2.303 < 2.31 gives true; with 2.3 it
            // gives false.
            return minorGameVersion < general.minimalClientVersion;
        }

        public static void SetNormalLogic()
        {
            logic = normalLogic;
            GameLogic.Init(logic);
        }

        /// <summary>
        /// Unlike RevertOnboardingLogic, this also repoints the logic field, so callers reading it
        /// see the onboarding rules until SetNormalLogic runs.
        /// </summary>
        public static void SetOnboardingLogic()
        {
            logic = onboarding.logic;
            GameLogic.Init(logic);
        }

        public static void RevertOnboardingLogic()
        {
            // Only the engine is reinitialised; the logic field keeps whatever it held before.
            GameLogic.Init(onboarding.logic);
        }
        
        public static int GetMastersLeagueTrophyThreshold()
        {
            // First throws InvalidOperationException when no arena has a masters league reward.
            var mastersLeagueStart = general.trophiesForArena.First(arena => arena.masterLeagueSeasonReward != null);
            return mastersLeagueStart.minTrophies;
        }
        
        public static int GetMastersLeagueFirstArenaIndex()
        {
            var mastersLeagueArenas = general.trophiesForArena.ToList()
                .FindIndex(arena => arena.masterLeagueSeasonReward != null);
            return mastersLeagueArenas;
        }
        
        public static int GetMastersLeagueLastArenaIndex()
        {
            var mastersLeagueArenas = general.trophiesForArena.ToList()
                .FindLastIndex(arena => arena.masterLeagueSeasonReward != null);
            return mastersLeagueArenas;
        }

        public static SkinModel GetPlayerSkin(String skinId)
        {
            var playerSkin = general.skins.Find(skin => skin.id == skinId);
            if (playerSkin == null)
            {
                // Falls back to the first skin that is marked default or has the id "pig-joe";
                // returns null when neither exists.
                playerSkin = general.skins.Find(skin => skin.isDefault || skin.id == "pig-joe");
            }

            return playerSkin;
        }

        public static ArenaItemConfig GetArenaById(String id)
        {
            return general.arenas.FirstOrDefault(arena => arena.id == id);
        }

        public static ArenaSettingsOverrides GetCurrentArenaMatchRulesOverride()
        {
            var userState = MainUser.Instance.GetUserState();
            if (general.trophiesForArena[userState.currentArenaIndex].overrides == null) return null;
            // Takes the last override in list order whose minimum is at or below the player's
            // trophies; with thresholds 0, 100, 200 and 150 trophies, the 100 entry is returned.
            // It returns null when none match.
            return general.trophiesForArena[userState.currentArenaIndex].overrides.LastOrDefault(conf =>
                conf.trophyThresholdMin <= userState.trophies);
        }

        internal static SpecialAbilityType GetDefaultAbility()
        {
            return SpecialAbilityType.JumpIn;
        }

        public static ChestTierModel GetChestTierModel(ChestTier chestTier)
        {
            return general.chestTiers.FirstOrDefault(model => model.tier == chestTier);
        }

        public static bool IsBoosterSaleActive()
        {
            // Both conditions must hold: a positive discount and an end time later than the
            // estimated server time.
            return general.boosterSaleDiscount > 0 && general.boosterSaleEndTime > network.MetaGameServerManager.Instance.EstimatedServerTime;
        }
    }
}
