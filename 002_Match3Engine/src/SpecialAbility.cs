/*
 * Abstract base for special abilities, which builds on Ability. A subclass's runtime class name is
 * parsed into its SpecialAbilityType, and that type selects its config from a static config model
 * shared by all instances. Init must therefore run before any ability is constructed through the
 * player constructors. Activation state is not stored on the ability itself but on the owning
 * player's model. GetByType is the factory: it maps known types to concrete classes and falls back
 * to reflection for any other type.
 */
using System;

using Match3Engine.Data;
using Match3Engine.Models;

using Match3Engine.SpecialAbilities;

namespace Match3Engine
{
	[Serializable]
	public abstract class SpecialAbility : Ability
	{
		public enum PassiveAbilityScope
		{
			None,
			Move,
			Turn
		}

		/// <summary>
		/// Shared by every instance and set only by Init. Until Init runs it is null, so
		/// GetConfigModel throws NullReferenceException.
		/// </summary>
		private static SpecialAbilitiesModel configData;

		public SpecialAbilityModel Config { get; private set; }
		public SpecialAbilityType Type { get; private set; }

		public int Steps 		{ get; protected set; }

		/// <summary>
		/// Reads and writes player.Model.activeSpecialAbilityType, so each player holds at most one
		/// active special ability at a time. Setting true on one ability replaces any other, and
		/// setting false clears the slot to None whichever ability is there.
		/// </summary>
		public override bool IsActivated {
			get {
				return player.Model.activeSpecialAbilityType == Type;
			}
			set {
				if(value) player.Model.activeSpecialAbilityType = Type; else player.Model.activeSpecialAbilityType = SpecialAbilityType.None;
			}
		}

		public int Cost {
			get	{
				// Returns -1 as a sentinel when no config was found for this type.
				if(Config != null) return Config.cost; else return -1;
			}
		}

		public virtual bool IsPassiveAbility { get { return false; } }
		// Only relevant for passive abilities
		public virtual bool DelayUse { get { return false; } }
		public virtual PassiveAbilityScope Scope { get { return PassiveAbilityScope.None; } }

		public SlotColor Color {
			get {
				if(Config != null) return Config.color; else return SlotColor.None;
			}
		}

		public SpecialAbility():base()
		{}

		public SpecialAbility(PlayerControl player):this(player, 0)
		{}

		public SpecialAbility(PlayerControl player, int requiredPositions):this(player, requiredPositions, 0)
		{}

		/// <summary>
		/// The type is derived from the runtime class, so a Magic subclass gets
		/// SpecialAbilityType.Magic, and the config lookup happens right after.
		/// </summary>
		public SpecialAbility(PlayerControl player, int requiredPositions, int requiredSwaps):base(player, requiredPositions, requiredSwaps)
		{
			Type = GetAbilityType (this);
			Config = GetConfigModel (Type);
		}
		
		/// <summary>
		/// Copies Type and the Config reference instead of re-parsing, so the copy shares the same
		/// config object.
		/// </summary>
		public SpecialAbility (SpecialAbility ability):base(ability)
		{
			Type = ability.Type;
			Config = ability.Config;
		}

		public virtual void Remove(GameLogic logic, Action doneCallback)
		{
			// The base version removes nothing and invokes the callback synchronously; a null
			// callback is skipped.
			if(doneCallback != null) doneCallback();
		}

		public static SpecialAbilityType GetAbilityType(SpecialAbility ability)
		{
			// Enum.Parse is case-sensitive and throws ArgumentException when the class name is not
			// a SpecialAbilityType member.
			return (SpecialAbilityType) Enum.Parse(typeof(SpecialAbilityType), ability.GetType ().Name);
		}

		public static void Init(SpecialAbilitiesModel config)
		{
			configData = config;
		}

		public static SpecialAbility GetByType(PlayerControl player, SpecialAbilityType abilityType)
		{
			switch(abilityType) {
				case SpecialAbilityType.Magic: return new Magic(player);
				case SpecialAbilityType.CreateSpecials: return new CreateSpecials(player);
				case SpecialAbilityType.AutoMatcher: return new AutoMatcher(player);
				case SpecialAbilityType.ExplodeSpecials: return new ExplodeSpecials(player);
				case SpecialAbilityType.Painter: return new Painter(player);
				case SpecialAbilityType.RubberDucky: return new RubberDucky(player);
				case SpecialAbilityType.BlazingBoard: return new BlazingBoard(player);
				case SpecialAbilityType.SpecialDelivery: return new SpecialDelivery(player);
				case SpecialAbilityType.SmallBoom: return new SmallBoom(player);
				case SpecialAbilityType.B52Bomber: return new B52Bomber(player);
				case SpecialAbilityType.UFOBeam: return new UFOBeam(player);
				case SpecialAbilityType.MemoryGame: return new MemoryGame(player);
				case SpecialAbilityType.BalloonBlast: return new BalloonBlast(player);
				case SpecialAbilityType.TapTime: return new TapTime(player);
				case SpecialAbilityType.Lightsabers: return new Lightsabers(player);
				case SpecialAbilityType.AllAboard: return new AllAboard(player);
				case SpecialAbilityType.DoctorColor: return new DoctorColor(player);
				case SpecialAbilityType.CrazyClovers: return new CrazyClovers(player);
				case SpecialAbilityType.RainbowExplosion: return new RainbowExplosion(player);
				case SpecialAbilityType.JeevesBot: return new JeevesBot(player);

				default:
					// The fallback resolves the class by full name. The class must exist in the
					// Match3Engine.SpecialAbilities namespace and have a constructor taking a
					// PlayerControl. Type.GetType returns null when no such type is found, and
					// Activator.CreateInstance then throws.
					System.Type t = System.Type.GetType("Match3Engine.SpecialAbilities."+abilityType.ToString());
					object instance = Activator.CreateInstance(t, player);
					return (SpecialAbility)instance;
			}
		}
		
		public static SpecialAbilityModel GetConfigModel(SpecialAbilityType type)
		{			
			return configData.GetConfig(type);
		}
		
		public static SpecialAbilityModel GetConfigModel(string type)
		{
			// The string must exactly match a SpecialAbilityType member name; otherwise Enum.Parse
			// throws before the lookup.
			return configData.GetConfig((SpecialAbilityType)Enum.Parse(typeof(SpecialAbilityType), type));
		}
	}
}
