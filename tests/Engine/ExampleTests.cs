using System;
using System.IO;
using Xunit;

namespace Tests.Engine
{
	public class ExampleTests
	{
		[Fact]
		public void ExamplePlaysABotMatchAndAnswersABadSeedWithItsUsage()
		{
			var output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				Assert.Equal(0, Match3Engine.Example.Program.Main(new[] { "classic", "1", "Advanced", "control" }));
				Assert.Equal(1, Match3Engine.Example.Program.Main(new[] { "classic", "x" }));
			}
			finally
			{
				Console.SetOut(console);
			}
			string[] lines = output.ToString().Trim().Split(Environment.NewLine);
			Assert.StartsWith("Arena classic (None), seed 1: Blue Advanced with SmallBoom vs Red Control", lines[0]);
			Assert.Contains(lines, line => line.StartsWith("  Blue swaps"));
			Assert.Contains("winner:", lines[lines.Length - 2]);
			Assert.StartsWith("usage:", lines[lines.Length - 1]);
		}
	}
}
