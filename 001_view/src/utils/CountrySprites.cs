using System.Linq;
using UnityEngine;

namespace utils
{
    /// <summary>Country flags, by ISO 3166 two-letter code (lower case sprite names).</summary>
    public static class CountrySprites
    {
        private const string PATH = "images/Flags/Flags";

        private static Sprite[] flags;

        private static Sprite[] Flags => flags ?? (flags = Resources.LoadAll<Sprite>(PATH));

        public static Sprite GetSprite(string countryCode)
        {
            if (string.IsNullOrEmpty(countryCode))
            {
                return null;
            }
            var name = countryCode.ToLowerInvariant();
            return Flags.FirstOrDefault(flag => flag.name == name);
        }

        public static Sprite GetRandomSprite()
        {
            return Flags.Length == 0 ? null : Flags[Random.Range(0, Flags.Length)];
        }
    }
}
