using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityPlayer;
using Xunit;

namespace Tests.Client.Start
{
	public class BootTests
	{
		// A fresh start: what earlier tests left in the client's statics is forgotten
		public BootTests()
		{
			Tests.Client.Core.CoreTestBase.ForgetEarlierTests();
		}

		// Feeds the host one line at a time, so that the next line can depend on the log so far (also the onboarding's).
		internal class LineSource : TextReader
		{
			private readonly IEnumerator<string> lines;

			public LineSource(IEnumerable<string> lines)
			{
				this.lines = lines.GetEnumerator();
			}

			public override string ReadLine()
			{
				return lines.MoveNext() ? lines.Current : null;
			}
		}

		private static IEnumerable<string> FramesUntil(StringWriter log, string text)
		{
			for (int i = 0; i < 300 && !log.ToString().Contains(text); i++)
			{
				yield return "frames 10";
			}
		}

		private static IEnumerable<string> Boot(StringWriter log, string choice = "ProceedAsGuessButton")
		{
			foreach (string line in FramesUntil(log, "-> FBConnection"))
			{
				yield return line;
			}
			yield return "click " + Player.BootObjectName + "/BootUI/Connection/" + choice;
			foreach (string line in FramesUntil(log, "MOVED from Boot to Home"))
			{
				yield return line;
			}
			yield return "frames 60";
			yield return "quit";
		}

		private static IEnumerable<string> DragInTheTutorialMatch(StringWriter log, List<string> swaps)
		{
			foreach (string line in Boot(log).TakeWhile(line => line != "quit"))
			{
				yield return line;
			}
			foreach (string line in FramesUntil(log, "new:WaitingPlayerInput"))
			{
				yield return line;
			}
			UnityEngine.Object.FindObjectsOfType<view.BoardView>().First(b => b.items != null).playerSwapped += (from, to) => swaps.Add(from + " " + to);
			// the tutorial's welcome bubble waits for a tap, then the hinted tile may be dragged up
			yield return "frames 120";
			yield return "tap MenusHost(Clone)/Bubble";
			yield return "frames 60";
			yield return "tree";
			yield return "drag 3 2 up";
			yield return "quit";
		}

		[Fact]
		public void ATypedDragOfABoardTileSwapsItOnTheBoard()
		{
			var log = new StringWriter();
			var swaps = new List<string>();
			Player.Run(new LineSource(DragInTheTutorialMatch(log, swaps)), log);

			Assert.Contains("Cell(Clone) (3 2) [", log.ToString());
			Assert.Equal(new[] { "(3,2) (3,1)" }, swaps);
		}

		[Fact]
		public void TheBootAuthenticatesWithTheMetaServerAndReachesTheHomePlaceAfterTheGuestChoice()
		{
			var log = new StringWriter();
			Player.Run(new LineSource(Boot(log)), log);

			string text = log.ToString();
			Assert.Contains("Response received for user/authenticate", text);
			Assert.Contains("click " + Player.BootObjectName + "/BootUI/Connection/ProceedAsGuessButton", text);
			Assert.True(text.IndexOf("-> FBConnection") < text.IndexOf("click "));
			Assert.Contains("Boot - Done", text);
			Assert.Contains("MOVED from Boot to Home", text);
			Assert.DoesNotContain("[Exception]", text);
			Assert.DoesNotContain("no active button", text);
			Assert.NotNull(controls.MainUser.Instance.GetUserState().userId);
		}

		[Fact]
		public void TheFacebookChoiceAtBootConnectsTheUserThroughTheFacebookLogin()
		{
			var log = new StringWriter();
			Player.Run(new LineSource(Boot(log, "ConnectButton")), log);

			Assert.Contains("Response received for facebook/connect", log.ToString());
			Assert.Contains("MOVED from Boot to Home", log.ToString());
			Assert.True(controls.MainUser.IsFbConnected);
			Facebook.Unity.FB.LogOut();
		}
	}
}
