// Stand-in for ExitGames.Client.Photon.EventData (Photon client): an event as it is received.
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;

namespace ExitGames.Client.Photon
{
	public class EventData
	{
		public byte Code;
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

		public int Sender { get { object sender = this[ParameterCode.ActorNr]; return sender != null ? (int)sender : -1; } }
		public object CustomData { get { return this[ParameterCode.CustomEventContent]; } }
	}
}
