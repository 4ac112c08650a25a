namespace Match3Engine
{
	public static class Logger
	{
	}
}
