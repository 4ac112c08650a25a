// Part of the meta server stand-in (the game's meta-game server): reads the fields of a request body, sent as an
// url-encoded form, or as multipart/form-data when the client adds binary fields (their text is kept as Latin-1).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace MetaServer
{
	public static class RequestForm
	{
		public static Dictionary<string, string> Read(string contentType, byte[] body)
		{
			var fields = new Dictionary<string, string>();
			if (contentType != null && contentType.StartsWith("multipart/form-data"))
			{
				string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
				foreach (string part in Encoding.Latin1.GetString(body).Split(boundary))
				{
					int headerEnd = part.IndexOf("\r\n\r\n");
					int nameStart = part.IndexOf("name=");
					if (headerEnd < 0 || nameStart < 0 || nameStart > headerEnd)
					{
						continue;
					}
					string name = part.Substring(nameStart + 5).Split(';', '\r')[0].Trim('"');
					string value = part.Substring(headerEnd + 4);
					fields[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
				}
				return fields;
			}
			foreach (string pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] keyValue = pair.Split('=', 2);
				fields[WebUtility.UrlDecode(keyValue[0])] = keyValue.Length > 1 ? WebUtility.UrlDecode(keyValue[1]) : "";
			}
			return fields;
		}
	}
}
