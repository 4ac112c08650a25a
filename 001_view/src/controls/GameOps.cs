using System.Text;
using UnityEngine;

namespace controls
{
    public static class GameOps
    {
        private const string LETTERS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string DIGITS = "0123456789";

        public static string GenerateRandomString(int length, bool withDigits)
        {
            var chars = withDigits ? LETTERS + DIGITS : LETTERS;
            var builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                builder.Append(chars[Random.Range(0, chars.Length)]);
            }
            return builder.ToString();
        }
    }
}
