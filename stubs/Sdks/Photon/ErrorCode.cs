// Stand-in for ExitGames.Client.Photon.LoadBalancing.ErrorCode (Photon LoadBalancing client): return codes of operations.
namespace ExitGames.Client.Photon.LoadBalancing
{
	public class ErrorCode
	{
		public const int Ok = 0;
		public const int OperationNotAllowedInCurrentState = -3;
		public const int InvalidOperation = -2;
		public const int InternalServerError = -1;
		public const int GameIdAlreadyExists = 0x7FFF - 1;
		public const int GameFull = 0x7FFF - 2;
		public const int GameClosed = 0x7FFF - 3;
		public const int ServerFull = 0x7FFF - 5;
		public const int NoRandomMatchFound = 0x7FFF - 7;
		public const int GameDoesNotExist = 0x7FFF - 9;
	}
}
