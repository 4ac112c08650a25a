// Stand-in for BestHTTP.HTTPResponse (Best HTTP asset): status and body of a finished request.
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		string dataAsText;

		public HTTPResponse(int statusCode, string message, byte[] data)
		{
			StatusCode = statusCode;
			Message = message;
			Data = data;
		}

		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }
		public byte[] Data { get; private set; }

		public string DataAsText
		{
			get
			{
				if (dataAsText == null && Data != null)
					dataAsText = Encoding.UTF8.GetString(Data);
				return dataAsText;
			}
		}
	}
}
