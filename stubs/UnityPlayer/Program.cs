// Stand-in for the Unity player executable: runs Player with the console as its input devices and log.
namespace UnityPlayer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Player.Run(System.Console.In, System.Console.Out);
		}
	}
}
