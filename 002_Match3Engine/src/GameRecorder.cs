using System;
using Match3Engine.Models;
using Match3Engine.Responses;
using Match3Engine.Data;

namespace Match3Engine
{
	public class GameRecorder
	{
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
			foreach (ComboModel combosToDestroy in obj.combosToDestroy)
			{
				int count = combosToDestroy.positions.Count;
				if (count != 3)
				{
					switch (count)
					{
					case 4:
						matchPlayStats.matchesFours++;
						break;
					case 5:
						if (combosToDestroy.CheckRShape())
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
				if (slotValueType >= Data.SlotValueType.Cross)
				{
					Data.SlotValueType slotValueType2 = Data.SlotValueType.Bomb;
					Data.SlotValueType slotValueType3 = Data.SlotValueType.Bomb;
					switch (slotValueType)
					{
					case Data.SlotValueType.Cross:
						slotValueType2 = (slotValueType3 = Data.SlotValueType.Row);
						break;
					case Data.SlotValueType.FireworksRow:
						slotValueType2 = Data.SlotValueType.Fireworks;
						slotValueType3 = Data.SlotValueType.Row;
						break;
					case Data.SlotValueType.FireworksColumn:
						slotValueType2 = Data.SlotValueType.Fireworks;
						slotValueType3 = Data.SlotValueType.Column;
						break;
					case Data.SlotValueType.FireworksBomb:
						slotValueType2 = Data.SlotValueType.Fireworks;
						slotValueType3 = Data.SlotValueType.Bomb;
						break;
					case Data.SlotValueType.FourthOfJuly:
						slotValueType2 = Data.SlotValueType.Fireworks;
						slotValueType3 = Data.SlotValueType.Fireworks;
						break;
					case Data.SlotValueType.BombColumn:
						slotValueType2 = Data.SlotValueType.Bomb;
						slotValueType3 = Data.SlotValueType.Column;
						break;
					case Data.SlotValueType.BombRow:
						slotValueType2 = Data.SlotValueType.Bomb;
						slotValueType3 = Data.SlotValueType.Row;
						break;
					case Data.SlotValueType.Star:
						slotValueType2 = (slotValueType3 = Data.SlotValueType.Bomb);
						break;
					}
					string key = slotValueType2.ToString();
					if (!matchPlayStats.specialsDestroyed.ContainsKey(key))
					{
						matchPlayStats.specialsDestroyed.Add(key, 0);
					}
					matchPlayStats.specialsDestroyed[key]++;
					key = slotValueType3.ToString();
					if (!matchPlayStats.specialsDestroyed.ContainsKey(key))
					{
						matchPlayStats.specialsDestroyed.Add(key, 0);
					}
					if (log != null)
					{
						log(string.Format("Adding {0} ,{1}", slotValueType2, slotValueType3));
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
				matchPlayStats.colorsDestroyed[obj.slotsDestroyed[i].color.ToString()]++;
			}
		}

		private void OnPlayerValidSwap(ValidSwapResponse obj)
		{
			if (log != null)
			{
				log("zzzz");
			}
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
