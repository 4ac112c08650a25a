/*
 * Base for abilities a player uses on the board. The ability's type comes from its class name, and
 * its settings come from a static config that Init must load before any ability is built through
 * the player constructor. Whether an ability is active is stored on the player's model, so only
 * one board ability can be active for a player at a time.
 */
using System;
using Match3Engine.Models;
using Match3Engine.Data;

namespace Match3Engine
{
	[Serializable]
	public abstract class BoardAbility : Ability
	{
		/// <summary>
		/// This is set once by Init and read by GetConfigModel; the player constructor reads it, so
		/// it needs Init to have run first.
		/// </summary>
		private static BoardAbilitiesModel configData;

		public BoardAbilityModel Config { get; set; }

		public BoardAbilityType Type { get; set; }

		public override bool IsActivated
		{
			get
			{
				return player.Model.activeBoardAbilityType == Type;
			}
			set
			{
				if (value)
				{
					player.Model.activeBoardAbilityType = Type;
				}
				else
				{
					player.Model.activeBoardAbilityType = BoardAbilityType.None;
				}
			}
		}

		public BoardAbility()
		{
		}

		public BoardAbility(PlayerControl player, int requiredPositions)
			: base(player, requiredPositions, 0)
		{
			Type = GetAbilityType(this);
			Config = GetConfigModel(Type);
		}

		public BoardAbility(BoardAbility ability)
			: base(ability)
		{
			// The config is copied into a new model rather than shared with the source ability.
			Config = new BoardAbilityModel(ability.Config);
			Type = ability.Type;
		}

		public static BoardAbilityType GetAbilityType(BoardAbility ability)
		{
			// The class name is parsed as an enum member, so a class named Hammer gives
			// BoardAbilityType.Hammer; a class name that is not a member makes Enum.Parse throw.
			return (BoardAbilityType)Enum.Parse(typeof(BoardAbilityType), ability.GetType().Name);
		}

		public static void Init(BoardAbilitiesModel config)
		{
			configData = config;
		}

		public static BoardAbility GetByType(PlayerControl player, BoardAbilityType abilityType)
		{
			switch (abilityType)
			{
			case BoardAbilityType.Hammer:
				return new BoardAbilities.Hammer(player);
			case BoardAbilityType.Shuffler:
				return new BoardAbilities.Shuffler(player);
			default:
			{
				// Other types are built by reflection. They need a class of the same name in this
				// namespace with a constructor that takes a PlayerControl.
				System.Type type = System.Type.GetType("Match3Engine.BoardAbilities." + abilityType);
				object obj = Activator.CreateInstance(type, player);
				return (BoardAbility)obj;
			}
			}
		}

		public static BoardAbilityModel GetConfigModel(BoardAbilityType type)
		{
			return configData.GetConfig(type);
		}
	}
}
