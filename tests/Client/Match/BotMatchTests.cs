using System.Threading;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Client.Match
{
	public class BotMatchTests : MatchTestBase
	{
		[Fact]
		public void ABotMatchIsPlayedToItsEndOnTheBoardAndThePlayersUI()
		{
			GameClientSide game = BuildMatch(BotMatch(Arena(2, 2), 42));
			GameResultModel result = null;
			game.gameEnd += r => result = r;
			var bot = (PlayerAIControl)game.RemotePlayer;

			// the local player lets its turn time out; the bot plays its moves and wins: its colour takes the board
			bool ended = PlayerLoop.RunUntil(() => { Thread.Sleep(1); return result != null; }, 20000);

			Assert.True(ended, "the game did not end");
			Assert.True(game.Logic.actionList.Exists(a => a.playerIndex == bot.Index && a.type == Match3Engine.PlayerActionType.Swap));
			Assert.True(bot.Score > game.LocalPlayer.Score);
			Assert.Equal(bot.Score.ToString(), GameUI.PlayerRight.Score.transform.Find("Text").GetComponent<TMP_Text>().text);
			for (int x = 0; x < BoardSize; x++)
			{
				for (int y = 0; y < BoardSize; y++)
				{
					Assert.Equal(bot.SlotType, game.boardView.GetSlotView(x, y).Slot.color);
				}
			}
		}
	}
}
