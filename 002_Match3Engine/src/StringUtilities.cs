using System.Linq;

namespace Match3Engine
{
	public static class StringUtilities
	{
		public static string GetPicURLFromID(string id)
		{
			return string.Format("https://graph.facebook.com/{0}/picture?type=large", id);
		}

		public static string GetFirstName(string name)
		{
			return name.Trim().Split(' ')[0];
		}

		public static string GetSurname(string name)
		{
			string[] parts = name.Trim().Split(' ');
			return parts.Length > 1 ? parts[parts.Length - 1] : string.Empty;
		}

		/// <summary>
		/// Unity's text does not lay out right-to-left scripts, so Hebrew and Arabic names are reversed.
		/// </summary>
		public static string LocalizeName(string name)
		{
			if (name.Any(c => c >= '\u0590' && c <= '\u06FF'))
				return new string(name.Reverse().ToArray());
			return name;
		}
	}
}
