using System;

namespace Match3Engine.Models
{
	[Serializable]
	public class RestoreUserData
	{
		public string newUserId;
		public string code;
		public string expiry;
		public string userName;
	}
}
