// Stand-in for Crosstales.BWF.BWFManager (Bad Word Filter asset): checks text, as whole words in any case,
// against the short word list this stand-in ships.
using System.Text.RegularExpressions;
using Crosstales.BWF.Model;

namespace Crosstales.BWF
{
	public static class BWFManager
	{
		static readonly string[] badWords =
		{
			"fuck", "fucker", "fucking", "shit", "bitch", "bastard", "asshole", "dick", "cock", "cunt",
			"pussy", "whore", "slut", "fag", "faggot", "nigger", "nigga", "retard", "wanker", "twat"
		};

		static readonly Regex badWordRegex = new Regex(@"\b(" + string.Join("|", badWords) + @")s?\b",
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		public static bool Contains(string text, ManagerMask mask = ManagerMask.All, params string[] sources)
		{
			return !string.IsNullOrEmpty(text) && (mask & ManagerMask.BadWord) != 0 && badWordRegex.IsMatch(text);
		}
	}
}
