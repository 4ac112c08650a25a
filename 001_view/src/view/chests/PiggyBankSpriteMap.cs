/*
 * Supplies piggy-bank sprites for special ability types from one Resources sprite set, building a
 * name-to-sprite cache on first use. Both getters share the static cache: they build it if it is
 * still null, translate the ability type to a sprite name, then look that name up. The silhouette
 * getter looks up the same name with a suffix added. A missing ability entry or sprite name throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;

using Match3Engine.Data;
using services;

using network;

using UnityEngine;

namespace view.chests
{
	public class PiggyBankSpriteMap
	{
		
		/// <summary>
		/// Null means the sprites are not loaded yet; CreateMap fills it.
		/// </summary>
		private static Dictionary<string, Sprite> spritesMap = null; 
	
		/// <summary>
		/// Several abilities share one sprite name, so EGG and BOMB_CHOCOLATE show the same card as
		/// FIRECRACKER3.
		/// </summary>
		private static Dictionary<SpecialAbilityType, string> abilityTypeSpriteName = new Dictionary<SpecialAbilityType, string>()
		{
			{SpecialAbilityType.BOX,"boosters-selection-cross-icon" },
			{SpecialAbilityType.SPECIAL_DELETE,"boosters-selection-special-del-card" },
			{SpecialAbilityType.Detonator,"boosters-selection-detonator-card" },
			{SpecialAbilityType.Nuke,"nuke-card" },
			{SpecialAbilityType.WAND,"boosters-selection-wand-card" },
			{SpecialAbilityType.FIRECRACKER3,"boosters-selection-firecracker-card" },
			{SpecialAbilityType.MAGIC_HAT,"boosters-selection-magic-hat-card" },
			{SpecialAbilityType.BUCKET,"boosters-selection-bucket-icon" },
			{SpecialAbilityType.AWL,"boosters-selection-awl-icon" },
			{SpecialAbilityType.DUCK,"boosters-selection-duckie-card" },
			{SpecialAbilityType.EGG, "boosters-selection-firecracker-card" },
			{SpecialAbilityType.UFO,"boosters-selection-ufo-card" },
			{SpecialAbilityType.BOMB_CHOCOLATE,"boosters-selection-firecracker-card" },
			{SpecialAbilityType.Dragon,"boosters-selection-dragon-card" },
			{SpecialAbilityType.BALLOON,"boosters-selection-balloon-icon" },
			{SpecialAbilityType.LIGHTNING_ROLL,"boosters-selection-disco-card" },
			{SpecialAbilityType.BACTERIA,"boosters-selection-virus-icon" },
			{SpecialAbilityType.HighVoltage,"boosters-selection-high-voltage-card" },
			{SpecialAbilityType.ROCKET,"boosters-selection-all-aboard-card" },
			{SpecialAbilityType.DoctorColor,"boosters-selection-doctor-color-card" },
			{SpecialAbilityType.LUCK_BOARD,"boosters-selection-crazy-clovers-card" },
			{SpecialAbilityType.AllAboard, "boosters-selection-all-aboard-card"},
			{SpecialAbilityType.FROG,"boosters-selection-all-aboard-card"},
			{SpecialAbilityType.ROBOT,"boosters-selection-jeeves-bot-card" }
		};

		private static void CreateMap()
		{
			Sprite[] allSprites = Resources.LoadAll<Sprite>("images/piggyBank/piggyBank");
			spritesMap = new Dictionary<string, Sprite>();
			foreach (Sprite sprite in allSprites)
			{
				// Sprite names must be unique in the loaded set, since Add throws on a duplicate
				// key.
				spritesMap.Add(sprite.name, sprite);
			}
		}

		public static Sprite GetSpecialAbilityInnerImage(SpecialAbilityType specialAbilityType)
		{
			if (spritesMap == null)
			{
				CreateMap();
			}
			
			return spritesMap[abilityTypeSpriteName[specialAbilityType]];
		}

		public static Sprite GetSpecialAbilityInnerImageSilhouette(SpecialAbilityType specialAbilityType)
		{
			if (spritesMap == null)
			{
				CreateMap();
			}

			// For example, Nuke resolves to "nuke-card-silhouette", which must exist in the same
			// sprite set.
			return spritesMap[abilityTypeSpriteName[specialAbilityType] + "-silhouette"];
		}
	}
}
