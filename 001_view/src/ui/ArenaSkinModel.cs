/*
 * Holds a static lookup from arena skin key strings to the asset names and progress color each
 * arena uses. The static constructor fills SkinMap once with one ArenaSkinModel per listed key.
 * Each entry names a scene object, a board background, select and challenge items and a medal as
 * plain strings. The string constants serve as the dictionary keys, and the Skin enum sits beside
 * them; nothing in this class converts between an enum value and a key.
 */
using System;
using System.Collections.Generic;
using Match3Engine.Data;
using UnityEngine;

namespace ui
{
    /// <summary>
    /// Serializable lets Unity's serializer store and show the public string and Color fields when
    /// an instance is a field of a serialized object.
    /// </summary>
    [Serializable]
    public class ArenaSkinModel
    {
        /// <summary>
        /// Every field is a plain name string. The class only stores them, so any loading by these
        /// names happens in the code that reads an entry.
        /// </summary>
        public string gameObject,
            boardBackground,
            selectItem, //pequeno no select
            challengeItem, //item do challenge
            medal;

        /// <summary>
        /// Built in the static constructor from a packed integer through utils.Helpers.FromHexRGBA.
        /// </summary>
        public Color progressColor;

        /// <summary>
        /// Fifteen values with None first, so default(Skin) is None. Declaration order fixes the
        /// underlying ints, from None = 0 through Funky = 14, so inserting a member shifts every
        /// value after it and changes what any stored int means.
        /// </summary>
        public enum Skin
        {
            None,
            Stage,
            Frozen,
            Jungle,
            Western,
            Pirates,
            Mexican,
            Tribal,
            Vegas,
            Academy,
            Cloud,
            Candy,
            Crystal,
            Miami,
            Funky
        }

        /// <summary>
        /// No SkinMap entry exists for this key. The indexer throws KeyNotFoundException for it, so
        /// a caller that may pass it needs TryGetValue or ContainsKey.
        /// </summary>
        public const string NONE = "none";
        /// <summary>
        /// Maps to an entry equal to the STAGE entry except for its medal field.
        /// </summary>
        public const string TEST = "test";
        /// <summary>
        /// Keys are lowercase hyphenated strings compared with the dictionary's default
        /// case-sensitive comparer, so "Spotlight-Stars" would not match.
        /// </summary>
        public const string STAGE = "spotlight-stars";
        public const string FROZEN = "frozen-feud";
        public const string JUNGLE = "jungle-rumble";
        public const string WESTERN = "dustville-duel";
        public const string PIRATES = "plunder-pirates";
        public const string MEXICAN = "sombrero-slam";
        public const string TRIBAL = "tribal-trouble";
        public const string VEGAS = "vegas-views";
        public const string ACADEMY = "academy-room";
        public const string CLOUD = "cloud-city";
        public const string CANDY = "candy-world";
        public const string CRYSTAL = "crystal-cave";
        public const string MIAMI = "miami-madness";
        /// <summary>
        /// Like NONE and FUNKY, this key has no SkinMap entry.
        /// </summary>
        public const string ROCKET = "rocket";
        /// <summary>
        /// No map entry here either, although the Skin enum has a Funky member.
        /// </summary>
        public const string FUNKY = "funky-tiles";

        /// <summary>
        /// Runs once, before SkinMap is first read. Reading a const such as STAGE does not trigger
        /// it, because constants are inlined where they are used.
        /// </summary>
        static ArenaSkinModel()
        {
            // Fourteen entries, each a separate instance, so editing one does not touch another.
            // STAGE, VEGAS and CANDY share one board background. CLOUD, CRYSTAL and MIAMI use
            // their own key constant as selectItem, so renaming one of those constants also
            // renames that asset reference. A duplicate key would make the initializer's Add
            // throw, which surfaces as a TypeInitializationException on first use.
            SkinMap = new Dictionary<string, ArenaSkinModel>()
            {
                {
                    TEST,
                    new ArenaSkinModel()
                    {
                        gameObject = "Stage",
                        boardBackground = "spotlight-stars-game-back",
                        selectItem = "spotlight_stars",
                        challengeItem = "challenge-spotlight-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0xFF3AB0FF),
                        medal = string.Empty
                    }
                },
                {
                    STAGE,
                    new ArenaSkinModel()
                    {
                        gameObject = "Stage",
                        boardBackground = "spotlight-stars-game-back",
                        selectItem = "spotlight_stars",
                        challengeItem = "challenge-spotlight-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0xFF3AB0FF),
                        medal = "spotlight_stars_wins"
                    }
                },
                {
                    FROZEN,
                    new ArenaSkinModel()
                    {
                        gameObject = "Frozen",
                        boardBackground = "frozen-game-back",
                        selectItem = "frozen",
                        challengeItem = "challenge-frozen-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0xA7EEFFFF),
                        medal = "frozen_feud_wins"
                    }
                },
                {
                    JUNGLE,
                    new ArenaSkinModel()
                    {
                        gameObject = "Jungle",
                        boardBackground = "jungle-game-back",
                        selectItem = "jungle",
                        challengeItem = "challenge-jungle-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0xAAEE00FF),
                        medal = "jungle_rumble_wins"
                    }
                },
                {
                    WESTERN,
                    new ArenaSkinModel()
                    {
                        gameObject = "Western",
                        boardBackground = "wild west-game-back",
                        selectItem = "dustville",
                        challengeItem = "challenge-dastville-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0xFFEE00FF),
                        medal = "dustville_duel_wins"
                    }
                },
                {
                    PIRATES,
                    new ArenaSkinModel()
                    {
                        gameObject = "Pirates",
                        boardBackground = "pirate-stars-game-back",
                        selectItem = "pirates",
                        challengeItem = "challenge-pirates-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0xF03F2AFF),
                        medal = "plunder_pirates_wins"
                    }
                },
                {
                    MEXICAN,
                    new ArenaSkinModel()
                    {
                        gameObject = "Mexican",
                        boardBackground = "mexico-game-back",
                        selectItem = "sombrero",
                        challengeItem = "challenge-sombrero-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0xFF4040FF),
                        medal = "sombrero_slam_wins"
                    }
                },
                {
                    TRIBAL,
                    new ArenaSkinModel()
                    {
                        gameObject = "Tribal",
                        boardBackground = "stone age-game-back",
                        selectItem = "tribal",
                        challengeItem = "challenge-tribal-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0x99BA30FF),
                        medal = "tribal_trouble_wins"
                    }
                },
                {
                    VEGAS,
                    new ArenaSkinModel()
                    {
                        gameObject = "Vegas",
                        boardBackground = "spotlight-stars-game-back",
                        selectItem = "vegas",
                        challengeItem = "challenge-vegas-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0xB534FFFF),
                        medal = "vegas_views_wins"
                    }
                },
                {
                    ACADEMY,
                    new ArenaSkinModel()
                    {
                        gameObject = "Academy",
                        boardBackground = "welcome-game-back",
                        selectItem = "auditions",
                        challengeItem = "challenge-",
                        progressColor = utils.Helpers.FromHexRGBA(0x00000000),
                        medal = string.Empty
                    }
                },
                {
                    CLOUD,
                    new ArenaSkinModel()
                    {
                        gameObject = "Cloud",
                        boardBackground = "cloud city-game-back",
                        selectItem = CLOUD,
                        challengeItem = "challenge-cloud-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0xEBD9A2FF),
                        medal = "cloud_city_wins"
                    }
                },
                {
                    CANDY,
                    new ArenaSkinModel()
                    {
                        gameObject = "Candy",
                        boardBackground = "spotlight-stars-game-back",
                        selectItem = "sugar-rush",
                        challengeItem = "challenge-sugar-rush-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0xF2457FFF),
                        medal = "sugar_rush_wins"
                    }
                },
                {
                    CRYSTAL,
                    new ArenaSkinModel()
                    {
                        gameObject = "Crystal",
                        boardBackground = "crystal-game-back",
                        selectItem = CRYSTAL,
                        challengeItem = "challenge-crystal-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0x28E2FFFF),
                        medal = "crystal_cave_wins"
                    }
                },
                {
                    MIAMI,
                    new ArenaSkinModel()
                    {
                        gameObject = "Miami",
                        boardBackground = "miami-game-back",
                        selectItem = MIAMI,
                        challengeItem = "challenge-miami-tab",
                        progressColor = utils.Helpers.FromHexRGBA(0x81D7F6FF),
                        medal = "miami_madness_wins"
                    }
                }
            };
        }

        /// <summary>
        /// The private setter keeps callers from replacing the dictionary. Callers still get the
        /// live instance, so any Add, Remove or field change they make is seen by every later
        /// reader.
        /// </summary>
        public static Dictionary<string, ArenaSkinModel> SkinMap { get; private set; }
    }
}
