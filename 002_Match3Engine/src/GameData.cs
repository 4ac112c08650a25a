/*
 * Builds strings and checksums for comparing game and build state. The state string joins both
 * players' states, the board and the turn and move counts. Unless the config asks for the full
 * form, the board part is replaced by a 64-bit hash. The checksums are Base64 MD5 digests of the
 * running assembly file and of the XML-serialized logic config.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Match3Engine.Models;

namespace Match3Engine
{
	public class GameData
	{
		public static string GetGameStateStringFull(GameLogic logic)
		{
			string text = string.Empty;
			text += logic.Players[0].GetStateString();
			text += logic.Players[1].GetStateString();
			text += logic.Board.GetStateString();
			return text + string.Format("{0}{1}", logic.Turns, logic.Moves);
		}

		public static string GetGameStateString(GameLogic logic)
		{
			// The compact form hashes only the board text. It also writes the counts with
			// separators, so Turns 3 and Moves 12 give "|3-12" where the full form gives "312".
			if (GameLogic.configData.sendFullGameStateToPhoton)
			{
				return GetGameStateStringFull(logic);
			}
			string text = string.Empty;
			text += logic.Players[0].GetStateString();
			text += logic.Players[1].GetStateString();
			text += ToHash(logic.Board.GetStateString());
			return text + string.Format("|{0}-{1}", logic.Turns, logic.Moves);
		}

		public static string GetCodeChecksum()
		{
			try
			{
				// This hashes the assembly file on disk. Any failure, such as no readable
				// location, gives an empty string.
				string location = Assembly.GetExecutingAssembly().Location;
				using (FileStream inputStream = File.OpenRead(location))
				{
					return Convert.ToBase64String(MD5.Create().ComputeHash(inputStream));
				}
			}
			catch (Exception)
			{
				return "";
			}
		}

		public static string GetConfigChecksum(LogicModel config)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(config.GetType());
			using (StringWriter stringWriter = new StringWriter())
			{
				xmlSerializer.Serialize(stringWriter, config);
				string s = stringWriter.ToString();
				byte[] inputBuffer = Encoding.UTF8.GetBytes(s);
				return Convert.ToBase64String(MD5.Create().ComputeHash(inputBuffer));
			}
		}

		public static ulong ToHash(string str)
		{
			// This is 64-bit FNV-1a: XOR in each byte, then multiply by the FNV prime, wrapping
			// modulo 2^64. Each char keeps only its low byte, and an empty string returns the
			// starting offset value.
			byte[] array = str.Select((char chara) => (byte)chara).ToArray();
			ulong num = 14695981039346656037uL;
			for (int i = 0; i < array.Length; i++)
			{
				num ^= array[i];
				num *= 1099511628211uL;
			}
			return num;
		}
	}
}
