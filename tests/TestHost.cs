using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Tests
{
	/// <summary>
	/// The tests run the player loop on a runner's pool thread and hold it there while frames run (Unity's main
	/// thread is its own). The HTTP client and the meta-server stand-in answer on pool threads: on a machine with one
	/// or two cores the pool would start those late (up to a second), so it keeps a few ready.
	/// </summary>
	internal static class TestHost
	{
		[ModuleInitializer]
		internal static void Init()
		{
			ThreadPool.GetMinThreads(out int workers, out int io);
			ThreadPool.SetMinThreads(Math.Max(workers, 8), Math.Max(io, 8));
		}
	}
}
