using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Match3Engine.Data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace utils
{
    public static class Helpers
    {
        /// <summary>Country name by ISO 3166 two-letter code.</summary>
        public static readonly Dictionary<string, string> countryCodes = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(culture => new RegionInfo(culture.Name))
            .Where(region => region.TwoLetterISORegionName.Length == 2)
            .GroupBy(region => region.TwoLetterISORegionName)
            .ToDictionary(group => group.Key, group => group.First().EnglishName);

        /// <summary>"hh:mm:ss"</summary>
        public static string SecondsToTimerString2(int seconds)
        {
            var time = TimeSpan.FromSeconds(Math.Max(0, seconds));
            return string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        /// <summary>"mm:ss", with the hours in front when there are any</summary>
        public static string SecondsToTimerString3(int seconds)
        {
            var time = TimeSpan.FromSeconds(Math.Max(0, seconds));
            return time.TotalHours >= 1
                ? string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds)
                : string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
        }

        /// <summary>The two largest units: "2d 5h", "5h 12m", "12m 30s" ("12m" without seconds)</summary>
        public static string SecondsToTimerString4(int seconds, bool showSeconds = true)
        {
            var time = TimeSpan.FromSeconds(Math.Max(0, seconds));
            if (time.TotalDays >= 1)
            {
                return string.Format("{0}d {1}h", (int)time.TotalDays, time.Hours);
            }
            if (time.TotalHours >= 1)
            {
                return string.Format("{0}h {1}m", time.Hours, time.Minutes);
            }
            return showSeconds ? string.Format("{0}m {1}s", time.Minutes, time.Seconds) : string.Format("{0}m", Math.Max(1, time.Minutes));
        }

        /// <summary>"m:ss"</summary>
        public static string SecondsToTimerString5(int seconds)
        {
            var time = TimeSpan.FromSeconds(Math.Max(0, seconds));
            return string.Format("{0}:{1:00}", (int)time.TotalMinutes, time.Seconds);
        }

        public static int RoundToStep(int value, int step)
        {
            return (int)Math.Round(value / (double)step) * step;
        }

        /// <summary>The price before the discount (percent), written like the store's price string.</summary>
        public static string GetOldPrice(float price, string priceString, int discount)
        {
            var oldPrice = price * 100f / (100 - discount);
            var number = Regex.Match(priceString, @"\d+([.,]\d+)?");
            if (!number.Success)
            {
                return oldPrice.ToString("0.00", CultureInfo.InvariantCulture);
            }
            var decimals = number.Groups[1].Success ? number.Groups[1].Value.Length - 1 : 0;
            var text = oldPrice.ToString("F" + decimals, CultureInfo.InvariantCulture);
            if (number.Groups[1].Success && number.Groups[1].Value[0] == ',')
            {
                text = text.Replace('.', ',');
            }
            return priceString.Substring(0, number.Index) + text + priceString.Substring(number.Index + number.Length);
        }

        /// <summary>0xRRGGBBAA</summary>
        public static Color FromHexRGBA(uint hex)
        {
            return new Color32((byte)(hex >> 24), (byte)(hex >> 16), (byte)(hex >> 8), (byte)hex);
        }

        /// <summary>0xRRGGBB</summary>
        public static Color FromHexRGB(int hex)
        {
            return new Color32((byte)(hex >> 16), (byte)(hex >> 8), (byte)hex, 255);
        }

        /// <summary>"1,234,567"</summary>
        public static string AddCommasToNumber(this int number)
        {
            return number.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>Numbers above the threshold as "12K", "12.5K", "1.2M".</summary>
        public static string ShortenNumberToString(this int number, int threshold, bool withDecimal = true)
        {
            if (number <= threshold || Math.Abs(number) < 1000)
            {
                return AddCommasToNumber(number);
            }
            var format = withDecimal ? "0.#" : "0";
            if (Math.Abs(number) >= 1000000)
            {
                return (number / 1000000f).ToString(format, CultureInfo.InvariantCulture) + "M";
            }
            return (number / 1000f).ToString(format, CultureInfo.InvariantCulture) + "K";
        }

        /// <summary>-1 or 1</summary>
        public static float GetRandomDirection()
        {
            return Random.value < 0.5f ? -1f : 1f;
        }

        /// <summary>The angle in [0, 360).</summary>
        public static float FormatAngle(float angle)
        {
            angle %= 360f;
            return angle < 0 ? angle + 360f : angle;
        }

        /// <summary>
        /// All cells of a width x height board in a spiral from the centre outwards (turning clockwise,
        /// or counter-clockwise for the left player). Points outside the board can occur on non-square boards.
        /// </summary>
        public static List<Point> TraverseSpiral(int width, int height, bool counterClockwise)
        {
            var points = new List<Point>();
            int centerX = (width - 1) / 2, centerY = (height - 1) / 2;
            int x = 0, y = 0, dx = 0, dy = -1;
            int size = Math.Max(width, height) + 1;
            for (int i = 0; i < size * size; i++)
            {
                points.Add(new Point(counterClockwise ? centerX - x : centerX + x, centerY + y));
                if (x == y || (x < 0 && x == -y) || (x > 0 && x == 1 - y))
                {
                    var turn = dx;
                    dx = -dy;
                    dy = turn;
                }
                x += dx;
                y += dy;
            }
            return points;
        }

        /// <summary>A booster type by its name (any case).</summary>
        public static SpecialAbilityType ParseSpecialAbilityType(this string type)
        {
            return (SpecialAbilityType)Enum.Parse(typeof(SpecialAbilityType), type, true);
        }

        /// <summary>Text input filter (TMP_InputField.onValidateInput): letters, digits and spaces only.</summary>
        public static char InputValidator(string text, int charIndex, char addedChar)
        {
            return char.IsLetterOrDigit(addedChar) || addedChar == ' ' ? addedChar : '\0';
        }
    }
}
