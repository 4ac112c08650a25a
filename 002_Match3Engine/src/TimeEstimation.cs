/*
 * Static lookup of estimated durations for game steps: combo destruction, ability activation and
 * use, board abilities and turn changes. When a type has no entry, the ability lookups return a
 * fixed default: 0 for activation and 2 for use. DestroyTime picks a base duration from the kinds
 * of combos present and adds a surcharge when a special combo is among them.
 */
using System.Collections.Generic;

namespace Match3Engine
{
	public class TimeEstimation
	{
		/// <summary>
		/// Durations per combo type, read by DestroyTime.
		/// </summary>
		private static Dictionary<Data.ComboType, float> times = new Dictionary<Data.ComboType, float>
		{
			{
				Data.ComboType.Normal,
				1f
			},
			{
				Data.ComboType.Special,
				0.85f
			},
			{
				Data.ComboType.SpecialSwap,
				1.5f
			},
			{
				Data.ComboType.Manual,
				3.5f
			}
		};

		/// <summary>
		/// Destruction durations keyed by special ability type.
		/// </summary>
		private static Dictionary<Data.SpecialAbilityType, float> destroyTimesAbility = new Dictionary<Data.SpecialAbilityType, float>
		{
			{
				Data.SpecialAbilityType.Nuke,
				4f
			},
			{
				Data.SpecialAbilityType.SpecialDelivery,
				1.8f
			},
			{
				Data.SpecialAbilityType.SmallBoom,
				1.8f
			},
			{
				Data.SpecialAbilityType.Magic,
				2f
			},
			{
				Data.SpecialAbilityType.Hammer,
				1.5f
			},
			{
				Data.SpecialAbilityType.ExplodeSpecials,
				2f
			},
			{
				Data.SpecialAbilityType.Grind,
				2f
			},
			{
				Data.SpecialAbilityType.CrossAttack,
				2f
			},
			{
				Data.SpecialAbilityType.Teleport,
				2f
			},
			{
				Data.SpecialAbilityType.DualRockets,
				2f
			},
			{
				Data.SpecialAbilityType.CreateSpecials,
				2f
			},
			{
				Data.SpecialAbilityType.Painter,
				2f
			},
			{
				Data.SpecialAbilityType.AutoMatcher,
				2f
			},
			{
				Data.SpecialAbilityType.RubberDucky,
				2f
			},
			{
				Data.SpecialAbilityType.B52Bomber,
				2f
			},
			{
				Data.SpecialAbilityType.UFOBeam,
				4f
			},
			{
				Data.SpecialAbilityType.MemoryGame,
				4f
			},
			{
				Data.SpecialAbilityType.BlazingBoard,
				2f
			},
			{
				Data.SpecialAbilityType.BalloonBlast,
				4f
			},
			{
				Data.SpecialAbilityType.TapTime,
				4f
			},
			{
				Data.SpecialAbilityType.Infection,
				4f
			},
			{
				Data.SpecialAbilityType.Lightsabers,
				4f
			},
			{
				Data.SpecialAbilityType.AllAboard,
				4f
			},
			{
				Data.SpecialAbilityType.DoctorColor,
				2f
			},
			{
				Data.SpecialAbilityType.CrazyClovers,
				2f
			},
			{
				Data.SpecialAbilityType.RainbowExplosion,
				3f
			},
			{
				Data.SpecialAbilityType.ReplayExplosions,
				3f
			},
			{
				Data.SpecialAbilityType.JeevesBot,
				3f
			}
		};

		/// <summary>
		/// Holds only the abilities that have an activation delay; AbilityActivateTime gives 0 for
		/// any other type.
		/// </summary>
		private static Dictionary<Data.SpecialAbilityType, float> activateTimesAbility = new Dictionary<Data.SpecialAbilityType, float>
		{
			{
				Data.SpecialAbilityType.Magic,
				0.2f
			},
			{
				Data.SpecialAbilityType.Hammer,
				0.2f
			},
			{
				Data.SpecialAbilityType.CrossAttack,
				0.2f
			},
			{
				Data.SpecialAbilityType.MemoryGame,
				2f
			},
			{
				Data.SpecialAbilityType.BlazingBoard,
				0.5f
			},
			{
				Data.SpecialAbilityType.TapTime,
				4f
			}
		};

		/// <summary>
		/// Use durations per ability; AbilityUseTime gives 2 for any type missing here.
		/// </summary>
		private static Dictionary<Data.SpecialAbilityType, float> useTimesAbility = new Dictionary<Data.SpecialAbilityType, float>
		{
			{
				Data.SpecialAbilityType.Nuke,
				4f
			},
			{
				Data.SpecialAbilityType.SpecialDelivery,
				1.8f
			},
			{
				Data.SpecialAbilityType.SmallBoom,
				1.8f
			},
			{
				Data.SpecialAbilityType.Magic,
				2f
			},
			{
				Data.SpecialAbilityType.Hammer,
				1.5f
			},
			{
				Data.SpecialAbilityType.ExplodeSpecials,
				2f
			},
			{
				Data.SpecialAbilityType.Grind,
				2f
			},
			{
				Data.SpecialAbilityType.CrossAttack,
				2f
			},
			{
				Data.SpecialAbilityType.Teleport,
				2f
			},
			{
				Data.SpecialAbilityType.DualRockets,
				2f
			},
			{
				Data.SpecialAbilityType.CreateSpecials,
				3f
			},
			{
				Data.SpecialAbilityType.Painter,
				3f
			},
			{
				Data.SpecialAbilityType.AutoMatcher,
				5f
			},
			{
				Data.SpecialAbilityType.RubberDucky,
				3f
			},
			{
				Data.SpecialAbilityType.B52Bomber,
				3f
			},
			{
				Data.SpecialAbilityType.UFOBeam,
				4f
			},
			{
				Data.SpecialAbilityType.MemoryGame,
				2f
			},
			{
				Data.SpecialAbilityType.BlazingBoard,
				2f
			},
			{
				Data.SpecialAbilityType.BalloonBlast,
				3f
			},
			{
				Data.SpecialAbilityType.TapTime,
				1f
			},
			{
				Data.SpecialAbilityType.Infection,
				3f
			},
			{
				Data.SpecialAbilityType.Lightsabers,
				4f
			},
			{
				Data.SpecialAbilityType.AllAboard,
				3f
			},
			{
				Data.SpecialAbilityType.DoctorColor,
				3f
			},
			{
				Data.SpecialAbilityType.CrazyClovers,
				3f
			},
			{
				Data.SpecialAbilityType.RainbowExplosion,
				3f
			},
			{
				Data.SpecialAbilityType.ReplayExplosions,
				3f
			},
			{
				Data.SpecialAbilityType.JeevesBot,
				3f
			}
		};

		public static float AbilityActivateTime(Data.SpecialAbilityType type)
		{
			// Checks for the key before indexing, so a type absent from the table yields 0 instead
			// of a missing-key exception.
			return activateTimesAbility.ContainsKey(type) ? activateTimesAbility[type] : 0f;
		}

		public static float AbilityUseTime(Data.SpecialAbilityType type)
		{
			return useTimesAbility.ContainsKey(type) ? useTimesAbility[type] : 2f;
		}

		/// <summary>
		/// Board abilities have no table: Shuffler activates at once and every other type takes
		/// 0.2.
		/// </summary>
		public static float AbilityActivateTime(Data.BoardAbilityType type)
		{
			if (type == Data.BoardAbilityType.Shuffler)
			{
				return 0f;
			}
			return 0.2f;
		}

		/// <summary>
		/// Shuffler takes 4 and every other board ability takes 2.
		/// </summary>
		public static float AbilityUseTime(Data.BoardAbilityType type)
		{
			if (type == Data.BoardAbilityType.Shuffler)
			{
				return 4f;
			}
			return 2f;
		}

		public static float NextTurn()
		{
			return 1f;
		}

		public static float DestroyTime(List<Models.ComboModel> combosToDestroy, Data.SpecialAbilityType abilityType)
		{
			// The base is the Normal time of 1, so an empty list yields 1.
			float time = times[Data.ComboType.Normal];
			Models.ComboModel specialSwapCombo = combosToDestroy.Find((Models.ComboModel combo) => combo.type == Data.ComboType.SpecialSwap);
			if (specialSwapCombo != null)
			{
				time = times[Data.ComboType.SpecialSwap];
			}
			// Checked after SpecialSwap, so Manual's 3.5 replaces 1.5 when both kinds are present.
			Models.ComboModel manualCombo = combosToDestroy.Find((Models.ComboModel combo) => combo.type == Data.ComboType.Manual);
			if (manualCombo != null)
			{
				time = times[Data.ComboType.Manual];
			}
			Models.ComboModel specialCombo = combosToDestroy.Find((Models.ComboModel combo) => combo.type == Data.ComboType.Special);
			// Special adds to the base rather than replacing it: a SpecialSwap combo plus a
			// Special combo gives 1.5 + 0.85 = 2.35.
			if (specialCombo != null)
			{
				time += times[Data.ComboType.Special];
			}
			return time;
		}
	}
}
