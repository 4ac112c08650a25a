// Stand-in for Firebase.Database.DatabaseError (Firebase Unity SDK): an error a database listener reports.
namespace Firebase.Database
{
	public sealed class DatabaseError
	{
		internal DatabaseError(int code, string message)
		{
			Code = code;
			Message = message;
		}

		public int Code { get; private set; }
		public string Message { get; private set; }

		public override string ToString()
		{
			return "DatabaseError: " + Message;
		}
	}
}
