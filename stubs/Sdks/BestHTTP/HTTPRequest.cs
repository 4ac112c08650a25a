// Stand-in for BestHTTP.HTTPRequest (Best HTTP asset): a real request sent with System.Net.Http on a task.
// Fields go as an url-encoded form, or as multipart/form-data when binary fields are added.
// The callback is delivered on the player loop's thread (HTTPUpdateDelegator.Update); on a connection
// failure it gets a null response, with State and Exception telling why.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BestHTTP
{
	public sealed class HTTPRequest
	{
		static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
		HTTPUpdateDelegator delegator;

		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<(string name, byte[] data, string fileName)> binaryFields = new List<(string, byte[], string)>();

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			Callback = callback;
		}

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; private set; }
		public OnRequestFinishedDelegate Callback { get; set; }
		public object Tag { get; set; }
		public bool DisableRetry { get; set; }
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
		public HTTPRequestStates State { get; internal set; }
		public HTTPResponse Response { get; internal set; }
		public Exception Exception { get; internal set; }

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddBinaryData(string fieldName, byte[] content, string fileName)
		{
			binaryFields.Add((fieldName, content, fileName));
		}

		public HTTPRequest Send()
		{
			State = HTTPRequestStates.Processing;
			delegator = HTTPUpdateDelegator.CheckInstance();
			Task.Run(Run);
			return this;
		}

		async Task Run()
		{
			int attempts = DisableRetry ? 1 : 2;
			for (int attempt = 1; attempt <= attempts; attempt++)
			{
				try
				{
					using (var cancel = new System.Threading.CancellationTokenSource(Timeout))
					using (HttpResponseMessage message = await client.SendAsync(BuildMessage(), cancel.Token))
					{
						byte[] data = await message.Content.ReadAsByteArrayAsync();
						Response = new HTTPResponse((int)message.StatusCode, message.ReasonPhrase, data);
						State = HTTPRequestStates.Finished;
						Exception = null;
						break;
					}
				}
				catch (OperationCanceledException e)
				{
					State = HTTPRequestStates.TimedOut;
					Exception = e;
				}
				catch (Exception e)
				{
					State = HTTPRequestStates.Error;
					Exception = e;
				}
			}
			delegator.Enqueue(this);
		}

		HttpRequestMessage BuildMessage()
		{
			var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
			if (binaryFields.Count > 0)
			{
				var form = new MultipartFormDataContent();
				foreach (var field in fields)
					form.Add(new StringContent(field.Value ?? ""), field.Key);
				foreach (var field in binaryFields)
					form.Add(new ByteArrayContent(field.data), field.name, field.fileName);
				message.Content = form;
			}
			else if (fields.Count > 0)
			{
				message.Content = new FormUrlEncodedContent(fields);
			}
			return message;
		}

		internal void Finish()
		{
			if (Callback != null)
				Callback(this, State == HTTPRequestStates.Finished ? Response : null);
		}
	}
}
