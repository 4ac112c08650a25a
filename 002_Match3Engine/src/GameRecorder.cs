/*
 * Collects per-player match statistics by subscribing to a game logic's events. Each handler
 * credits the player who is current when the event fires, using that player's index into a
 * two-element array. Destruction events tally combos by size, split combined specials into their
 * two component kinds, and count destroyed colors. Valid swaps count merges by the special value
 * involved. Without a game logic the stats exist, but nothing updates them.
 */
using System;
using Match3Engine.Models;
using Match3Engine.Responses;
using Match3Engine.Data;

namespace Match3Engine
{
	public class GameRecorder
	{
		/// <summary>
		/// Optional static sink for diagnostic messages; every log call is skipped while it is
		/// null.
		/// </summary>
		public static Action<string> log;

		public GameLogic gameLogic;

		public MatchPlayStats[] matchStats;

		public GameRecorder(GameLogic logic = null)
		{
			InitPlayerStatsObjects();
			gameLogic = logic;
			if (gameLogic == null)
			{
				return;
			}
			gameLogic.onDestroyed += OnDestoryed;
			gameLogic.onPlayerSwappedValid += OnPlayerValidSwap;
			gameLogic.onPlayerAbilityUse += OnPlayerAbilityUsed;
			gameLogic.onPlayerBoardAbilityUse += OnPlayerBoardAbilityUsed;
		}

		private void InitPlayerStatsObjects()
		{
			// One entry per player index, so an index above 1 falls outside the array.
			matchStats = new MatchPlayStats[2]
			{
				new MatchPlayStats(),
				new MatchPlayStats()
			};
		}

		private void OnPlayerAbilityUsed(AbilityUseResponse obj)
		{
			MatchPlayStats matchPlayStats = matchStats[gameLogic.CurrentPlayer.Index];
			matchPlayStats.abilityUsed++;
		}

		private void OnPlayerBoardAbilityUsed(AbilityUseResponse obj)
		{
		}

		private void OnDestoryed(DestructionResponse obj)
		{
			MatchPlayStats matchPlayStats = matchStats[gameLogic.CurrentPlayer.Index];
			foreach (ComboModel combo in obj.combosToDestroy)
			{
				// Only sizes 3, 4 and 5 are counted; a combo of any other size adds nothing.
				int count = combo.positions.Count;
				if (count != 3)
				{
					switch (count)
					{
					case 4:
						matchPlayStats.matchesFours++;
						break;
					case 5:
						if (combo.CheckRShape())
						{
							matchPlayStats.matchesRShapes++;
						}
						else
						{
							matchPlayStats.matchesFives++;
						}
						break;
					}
				}
				else
				{
					matchPlayStats.matchesThrees++;
				}
			}
			for (int i = 0; i < obj.specialsDestroyed.Count; i++)
			{
				Data.SlotValueType slotValueType = obj.specialsDestroyed[i];
				// Values from Cross upward are combined specials, and each is credited as two
				// component kinds; an unlisted value falls back to Bomb twice.
				if (slotValueType >= Data.SlotValueType.Cross)
				{
					Data.SlotValueType firstPart = Data.SlotValueType.Bomb;
					Data.SlotValueType secondPart = Data.SlotValueType.Bomb;
					switch (slotValueType)
					{
					case Data.SlotValueType.Cross:
						// Both parts are Row, so one Cross raises the "Row" count by two.
						firstPart = (secondPart = Data.SlotValueType.Row);
						break;
					case Data.SlotValueType.FireworksRow:
						firstPart = Data.SlotValueType.Fireworks;
						secondPart = Data.SlotValueType.Row;
						break;
					case Data.SlotValueType.FireworksColumn:
						firstPart = Data.SlotValueType.Fireworks;
						secondPart = Data.SlotValueType.Column;
						break;
					case Data.SlotValueType.FireworksBomb:
						firstPart = Data.SlotValueType.Fireworks;
						secondPart = Data.SlotValueType.Bomb;
						break;
					case Data.SlotValueType.FourthOfJuly:
						firstPart = Data.SlotValueType.Fireworks;
						secondPart = Data.SlotValueType.Fireworks;
						break;
					case Data.SlotValueType.BombColumn:
						firstPart = Data.SlotValueType.Bomb;
						secondPart = Data.SlotValueType.Column;
						break;
					case Data.SlotValueType.BombRow:
						firstPart = Data.SlotValueType.Bomb;
						secondPart = Data.SlotValueType.Row;
						break;
					case Data.SlotValueType.Star:
						firstPart = (secondPart = Data.SlotValueType.Bomb);
						break;
					}
					// For example, FireworksRow adds one to "Fireworks" and one to "Row"; each key
					// is created at zero the first time it appears.
					string key = firstPart.ToString();
					if (!matchPlayStats.specialsDestroyed.ContainsKey(key))
					{
						matchPlayStats.specialsDestroyed.Add(key, 0);
					}
					matchPlayStats.specialsDestroyed[key]++;
					key = secondPart.ToString();
					if (!matchPlayStats.specialsDestroyed.ContainsKey(key))
					{
						matchPlayStats.specialsDestroyed.Add(key, 0);
					}
					if (log != null)
					{
						log(string.Format("Adding {0} ,{1}", firstPart, secondPart));
					}
					matchPlayStats.specialsDestroyed[key]++;
				}
				else
				{
					string key = slotValueType.ToString();
					if (!matchPlayStats.specialsDestroyed.ContainsKey(key))
					{
						matchPlayStats.specialsDestroyed.Add(key, 0);
					}
					matchPlayStats.specialsDestroyed[key]++;
					if (log != null)
					{
						log(string.Format("Adding {0} ", key));
					}
				}
			}
			for (int i = 0; i < obj.slotsDestroyed.Count; i++)
			{
				// No key is added here, so each color's name must already be present in
				// colorsDestroyed.
				matchPlayStats.colorsDestroyed[obj.slotsDestroyed[i].color.ToString()]++;
			}
		}

		private void OnPlayerValidSwap(ValidSwapResponse obj)
		{
			if (log != null)
			{
				log("zzzz");
			}
			// Position1 is checked first, so when both slots are special swaps only the first
			// slot's value is counted.
			string text = null;
			if (gameLogic.Board[obj.position1].IsSpecialSwap)
			{
				text = gameLogic.Board[obj.position1].value.ToString();
			}
			else if (gameLogic.Board[obj.position2].IsSpecialSwap)
			{
				text = gameLogic.Board[obj.position2].value.ToString();
			}
			if (log != null)
			{
				log(string.Format("OnPlayerValidSwap restult {0} {1} {2}", text, gameLogic.Board[obj.position1].value.ToString(), gameLogic.Board[obj.position2].value.ToString()));
			}
			// A swap with no special slot leaves the merge counts unchanged.
			if (text != null)
			{
				MatchPlayStats matchPlayStats = matchStats[gameLogic.CurrentPlayer.Index];
				if (!matchPlayStats.mergesCount.ContainsKey(text))
				{
					matchPlayStats.mergesCount.Add(text, 0);
				}
				matchPlayStats.mergesCount[text]++;
			}
		}
	}
}
