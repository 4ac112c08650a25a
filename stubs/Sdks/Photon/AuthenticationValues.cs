// Stand-in for ExitGames.Client.Photon.LoadBalancing.AuthenticationValues (Photon LoadBalancing client):
// the user id and custom authentication parameters sent on connect.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class AuthenticationValues
	{
		public AuthenticationValues() { }
		public AuthenticationValues(string userId) { UserId = userId; }

		public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;
		public string AuthGetParameters { get; set; }
		public object AuthPostData { get; set; }
		public string UserId { get; set; }

		public void AddAuthParameter(string key, string value)
		{
			string ampersand = string.IsNullOrEmpty(AuthGetParameters) ? "" : "&";
			AuthGetParameters = string.Format("{0}{1}{2}={3}", AuthGetParameters, ampersand, System.Uri.EscapeDataString(key), System.Uri.EscapeDataString(value));
		}
	}
}
