using System;

namespace Match3Engine.Utils
{
	/// <summary>
	/// Deterministic random numbers: the n-th number depends only on the seed and n (the counter),
	/// so a game saved with its seed and counter goes on with the same numbers.
	/// </summary>
	[Serializable]
	public class RandomWrapper
	{
		public uint Seed { get; private set; }
		public int counter { get; private set; }

		public RandomWrapper()
			: this(Environment.TickCount)
		{ }

		public RandomWrapper(int seed)
			: this(seed, 0)
		{ }

		public RandomWrapper(int seed, int counter)
		{
			Seed = (uint)seed;
			this.counter = counter;
		}

		uint Next()
		{
			ulong z = ((ulong)Seed << 32 | (uint)counter++) + 0x9E3779B97F4A7C15UL;
			z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
			z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
			return (uint)((z ^ (z >> 31)) >> 32);
		}

		public int Range(int min, int maxExclusive)
		{
			if (maxExclusive <= min)
				return min;
			return min + (int)(Next() % (uint)(maxExclusive - min));
		}

		public bool Chance(int percent)
		{
			return Range(0, 100) < percent;
		}

		public RandomWrapper Clone()
		{
			return new RandomWrapper((int)Seed, counter);
		}
	}
}
