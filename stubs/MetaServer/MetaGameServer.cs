// Stand-in for the game's meta-game server (network/MetaGameServerManager's "serverAddress"): an HTTP server on
// 127.0.0.1 at a free port, answering each POST to /<endpoint> with the JSON the client reads
// ({"success", "reason", "serverTime", "data", "userState"}). Unknown endpoints answer 404, requests that a handler
// cannot read answer 400; both with "success": false, which the client takes as a failed request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MetaServer
{
	public class MetaGameServer
	{
		private readonly HttpListener listener = new HttpListener();
		private Thread thread;

		public MetaGame Game { get; private set; }

		// The address to give the client, "http://127.0.0.1:<port>/".
		public string Address { get; private set; }

		// Serves the configuration that ships with the engine (data/configurations.json beside this assembly).
		public MetaGameServer() : this(Path.Combine(AppContext.BaseDirectory, "data", "configurations.json"))
		{
		}

		public MetaGameServer(string configurationsPath)
		{
			Game = new MetaGame(JObject.Parse(File.ReadAllText(configurationsPath)));
		}

		public void Start()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			Address = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Address);
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true, Name = "MetaGameServer" };
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
			thread.Join();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}

				try
				{
					Answer(context);
				}
				catch (Exception)
				{
					// the client went away, or Stop closed the listener, while the request was being answered
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			var body = new MemoryStream();
			context.Request.InputStream.CopyTo(body);
			string endPoint = context.Request.Url.AbsolutePath.TrimStart('/');

			int status = 200;
			JObject answer;
			try
			{
				answer = Game.Handle(endPoint, RequestForm.Read(context.Request.ContentType, body.ToArray()));
			}
			catch (Exception e)
			{
				status = 400;
				answer = MetaGame.Failure("bad_request: " + e.Message);
			}
			if (answer == null)
			{
				status = 404;
				answer = MetaGame.Failure("unknown_endpoint");
			}

			byte[] data = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = data.Length;
			context.Response.OutputStream.Write(data, 0, data.Length);
			context.Response.Close();
		}
	}
}
