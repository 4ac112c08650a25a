// Stand-in for ExitGames.Client.Photon.OperationResponse (Photon client): the answer to an operation.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class OperationResponse
	{
		public byte OperationCode;
		public short ReturnCode;
		public string DebugMessage;
		public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

		public object this[byte key]
		{
			get
			{
				object value;
				Parameters.TryGetValue(key, out value);
				return value;
			}
			set { Parameters[key] = value; }
		}

		public override string ToString()
		{
			return string.Format("OperationResponse {0}: ReturnCode: {1} ({2})", OperationCode, ReturnCode, DebugMessage);
		}
	}
}
