using Match3Engine.Data;
using Match3Engine.Models;
using models;
using TMPro;
using ui;
using UnityEngine;
using Xunit;

namespace Tests.Client.Screens
{
	public class MatchEndTests : ScreensTestBase
	{
		PopupMatchEnd Show(bool won, int stars, GameState resultState)
		{
			var popup = PlayerLoop.Placeholder("PopupMatchEnd").AddComponent<PopupMatchEnd>();
			popup.Init(new MatchEndModel
			{
				didUserWon = won, userScore = won ? 320 : 150, opponentScore = won ? 150 : 320, opponentName = "Rival",
				matchType = MatchType.ClassicMode, userTrophies = 120,
				gameResultModel = new GameResultModel { starsCollected = stars, resultState = resultState, trophiesEarned = won ? 20 : -10 }
			});
			return popup;
		}

		static string Text(PopupMatchEnd popup, string path)
		{
			return popup.transform.Find(path).GetComponent<TMP_Text>().text;
		}

		[Fact]
		public void WinWithAllStarsShowsALandslide()
		{
			var popup = Show(true, 3, GameState.Player1Win);
			PlayerLoop.RunFrames(60);

			Assert.True(popup.transform.Find("ResultContainer/TextWin").gameObject.activeSelf);
			Assert.False(popup.transform.Find("ResultContainer/TextLose").gameObject.activeSelf);
			Assert.Equal("LANDSLIDE WIN!", Text(popup, "ResultContainer/TextWin"));
			Assert.Equal("320", Text(popup, "ResultContainer/Player1Score"));
			Assert.Equal("100", Text(popup, "ResultContainer/Player1/Trophies/TextLevel"));
			Assert.True(popup.transform.Find("ResultContainer/Stars/star3").gameObject.activeSelf);
		}

		[Fact]
		public void LossByGivingUpIsATechnicalLoss()
		{
			var popup = Show(false, 1, GameState.PLAYER_GIVE_UP);

			Assert.Equal("TECHNICAL LOSS", Text(popup, "ResultContainer/TextLose"));
			Assert.True(popup.transform.Find("ResultContainer/Stars/star1").gameObject.activeSelf);
			Assert.False(popup.transform.Find("ResultContainer/Stars/star2").gameObject.activeSelf);
		}
	}
}
