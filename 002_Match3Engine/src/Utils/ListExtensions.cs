using System.Collections.Generic;

namespace Match3Engine.Utils
{
	public static class ListExtensions
	{
		static readonly RandomWrapper random = new RandomWrapper();

		public static T Sample<T>(this IList<T> list, RandomWrapper random)
		{
			return list[random.Range(0, list.Count)];
		}

		public static T Sample<T>(this IList<T> list)
		{
			return list.Sample(random);
		}

		/// <summary>
		/// Shuffles the list in place (Fisher-Yates) and returns it.
		/// </summary>
		public static List<T> Shuffle<T>(this List<T> list, RandomWrapper random)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = random.Range(0, i + 1);
				T item = list[i];
				list[i] = list[j];
				list[j] = item;
			}
			return list;
		}

		public static List<T> Shuffle<T>(this List<T> list)
		{
			return list.Shuffle(random);
		}
	}
}
