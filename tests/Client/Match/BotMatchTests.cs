using System.Collections.Generic;
using System.Linq;
using controls;
using Match3Engine.Data;
using Match3Engine.Models;
using services;
using TMPro;
using ui;
using UnityEngine;
using Xunit;

namespace Tests.Client.Match
{
	public class BotMatchTests : MatchTestBase
	{
		[Fact]
		public void ABotMatchIsPlayedToItsEndThenTheMatchEndPopupLeadsHome()
		{
			GameClientSide game = BuildMatch(BotMatch(Arena(4, 2), 42));
			GameResultModel result = null;
			game.gameEnd += r => result = r;
			var bot = (PlayerAIControl)game.RemotePlayer;
			// the user's trophies on the meta server by the match's end
			Server.Game.Users[0].trophies = 52;

			// the local player lets its turn time out; the bot plays its moves and wins: its colour takes the board
			// the top panel counts the two rounds from one
			var rounds = new List<string>();
			TMP_Text round = GameUI.Elements.Rounds.transform.Find("Text").GetComponent<TMP_Text>();
			bool ended = RunUntil(() =>
			{
				if (rounds.LastOrDefault() != round.text)
				{
					rounds.Add(round.text);
				}
				return result != null;
			}, 20000);

			Assert.True(ended, "the game did not end");
			Assert.Equal(new[] { "ROUND 1/2", "ROUND 2/2" }, rounds);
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

			// the match-end popup shows the scores and the user's trophies as the meta server has them; closing it goes Home
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.PopupMatchEnd, 600), "no match-end popup");
			Transform popup = Object.FindObjectOfType<PopupMatchEnd>().transform;
			Assert.Equal(bot.Score.ToString(), popup.Find("ResultContainer/Player2Score").GetComponent<TMP_Text>().text);
			Assert.Equal((52 - result.trophiesEarned).ToString(), popup.Find("ResultContainer/Player1/Trophies/TextLevel").GetComponent<TMP_Text>().text);
			popup.Find("ButtonCancel").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Home, 600), "not back at Home");
			Assert.Null(AppManager.Instance.activeGame);
		}
	}
}
