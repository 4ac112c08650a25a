using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using controls;
using Match3Engine.Models;
using UnityPlayer;
using Xunit;

namespace Tests.Client.Start
{
	/// <summary>
	/// A new guest's onboarding in the host, by typed lines: taps anywhere for the host's bubbles, drags of the board
	/// tiles that the tutorial leaves free, and the match-end popup's close back to Home.
	/// </summary>
	public class OnboardingTests
	{
		public OnboardingTests()
		{
			Tests.Client.Core.CoreTestBase.ForgetEarlierTests();
		}

		private static int drags;

		// A drag into a match of a tile that the tutorial leaves free, as "drag C R DIR" (the next one each time, as the
		// tutorial may also hold a free tile to one direction)
		private static string FreeMatchDrag()
		{
			GameClientSide game = AppManager.Instance?.activeGame?.game;
			if (game == null || game.CurrentPlayer != game.LocalPlayer || !game.LocalPlayer.IsCanPlay)
			{
				return null;
			}
			List<string> free = game.Logic.currentPossibleMoves.SelectMany(move => new[] { (move.a, move.b), (move.b, move.a) })
				.Where(m => !game.boardView.GetSlotView(m.Item1).GetComponent<SlotDrag>().locked)
				.Select(m => "drag " + m.Item1.x + " " + m.Item1.y + " " + (m.Item2.x > m.Item1.x ? "right" : m.Item2.x < m.Item1.x ? "left" : m.Item2.y > m.Item1.y ? "down" : "up"))
				.ToList();
			return free.Count == 0 ? null : free[drags++ % free.Count];
		}

		// Boots a new guest, then plays the tutorial until the log holds the end text (onStep runs on every line)
		private static IEnumerable<string> Play(StringWriter log, string end, Action onStep = null)
		{
			for (int i = 0; i < 300 && !log.ToString().Contains("-> FBConnection"); i++)
			{
				yield return "frames 10";
			}
			yield return "click " + Player.BootObjectName + "/BootUI/Connection/ProceedAsGuessButton";
			for (int i = 0; i < 2000 && !log.ToString().Contains(end); i++)
			{
				onStep?.Invoke();
				yield return AppManager.Instance?.flow.CurrentPlace == services.AppPlace.PopupMatchEnd
					? "click CameraPopupsUI/PopupMatchEnd(Clone)/ButtonCancel"
					: FreeMatchDrag() ?? "tap CameraUI";
				yield return "frames 30";
			}
			yield return "quit";
		}

		[Fact]
		public void ANewGuestPlaysTheOpeningTutorialAndIsBackAtHomeForTheFirstGame()
		{
			var log = new StringWriter();
			bool played = false;
			// Home's Play, once the tutorial waits for it
			Action play = () =>
			{
				if (!played && log.ToString().Contains("ONBOARDING FirstGame : WaitForMainMenuPlayClick"))
				{
					played = true;
					AppManager.Flow.GetSection(services.AppPlace.Home).transform.Find("ButtonPlay").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
				}
			};
			Player.Run(new BootTests.LineSource(Play(log, "ONBOARDING FirstGame : InitializeGame", play)), log);

			string text = log.ToString();
			Assert.Contains("ONBOARDING Opening : ExplainSpecialMatch", text);
			Assert.Contains("MOVED from PopupMatchEnd to Home", text);
			Assert.Contains("ONBOARDING FirstGame : WaitForMainMenuPlayClick", text);
			Assert.Contains("MOVED from Home to Game", text);
			Assert.DoesNotContain("MOVED from Home to PopupBoosterSelect", text);
			Assert.Equal(1, MainUser.Instance.GetUserState().onboardingPhase);
			Assert.DoesNotContain("[Exception]", text);
			Assert.DoesNotContain("[Error]", text);
		}

		[Fact]
		public void LeavingTheOpeningTutorialSkipsTheOnboardingToHome()
		{
			var log = new StringWriter();
			bool left = false;
			// the in-game settings' leave confirmation, once the tutorial asks for the first move
			Action leave = () =>
			{
				if (!left && log.ToString().Contains("ONBOARDING Opening : StartGameAndHighlightBasicCombo"))
				{
					left = true;
					view.GameBuilder.SettingsPopup.LeaveGame();
				}
			};
			Player.Run(new BootTests.LineSource(Play(log, "MOVED from PopupMatchEnd to Home", leave)), log);

			string text = log.ToString();
			Assert.True(left);
			Assert.Contains("MOVED from PopupMatchEnd to Home", text);
			Assert.DoesNotContain("ONBOARDING Opening : MakeSecondMove", text);
			Assert.Equal(4, MainUser.Instance.GetUserState().onboardingPhase);
			Assert.DoesNotContain("[Exception]", text);
		}
	}
}
