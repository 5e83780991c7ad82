// Stand-in for the maker's DG.Utils.Net.DGClient: the client of the DG application server.
// CreateConnectionInstance keeps its arguments; Connection.Hello and GetInfo each open a TCP
// connection to DGServer:DGServerPort and exchange one line with the server (here the DGServer
// stand-in program); GetLastError says why the last exchange failed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace DG.Utils.Net
{
	public class DGClient
	{
		private static readonly DGClient _instance = new DGClient();
		private readonly Dictionary<int, DGConnection> _connections = new Dictionary<int, DGConnection>();

		public static DGClient Instance
		{
			get { return _instance; }
		}

		public DGConnection Connection { get; private set; }

		public void CreateConnectionInstance(int appID, string dgServer, int dgServerPort, string sqlServer, string user, string company)
		{
			lock (_connections)
			{
				Connection = new DGConnection(appID, dgServer, dgServerPort, sqlServer, user, company);
				_connections[appID] = Connection;
			}
		}

		public void KillConnectionInstance(int appID)
		{
			lock (_connections)
			{
				DGConnection conn;
				if (_connections.TryGetValue(appID, out conn))
				{
					_connections.Remove(appID);
					if (Connection == conn)
						Connection = null;
				}
			}
		}

		public class DGConnection
		{
			private const int TIMEOUT_MS = 5000;
			private string _lastError = "";

			public int ApplicationID { get; private set; }
			public string DGServer { get; private set; }
			public int DGServerPort { get; private set; }
			public string SQLServer { get; private set; }
			public string User { get; private set; }
			public string Company { get; private set; }

			internal DGConnection(int appID, string dgServer, int dgServerPort, string sqlServer, string user, string company)
			{
				ApplicationID = appID;
				DGServer = dgServer;
				DGServerPort = dgServerPort;
				SQLServer = sqlServer;
				User = user;
				Company = company;
			}

			/// <summary>
			/// Greets the server; true when it answers OK. serverInitialized is set from its answer.
			/// </summary>
			public bool Hello(ref bool serverInitialized)
			{
				string[] reply = Exchange("HELLO\t" + ApplicationID + "\t" + User + "\t" + Company + "\t" + SQLServer);
				if (reply == null)
					return false;
				serverInitialized = reply.Length > 1 && reply[1] == "1";
				return true;
			}

			public void GetInfo(ref string execInfo, ref string readInfo)
			{
				string[] reply = Exchange("INFO");
				if (reply == null)
					throw new ApplicationException(_lastError);
				execInfo = reply.Length > 1 ? reply[1] : "";
				readInfo = reply.Length > 2 ? reply[2] : "";
			}

			public string GetLastError()
			{
				return _lastError;
			}

			private string[] Exchange(string request)
			{
				_lastError = "";
				try
				{
					using (TcpClient client = new TcpClient())
					{
						IAsyncResult ar = client.BeginConnect(DGServer, DGServerPort, null, null);
						if (!ar.AsyncWaitHandle.WaitOne(TIMEOUT_MS))
							throw new TimeoutException("no answer within " + TIMEOUT_MS / 1000 + " seconds");
						client.EndConnect(ar);
						client.ReceiveTimeout = TIMEOUT_MS;
						NetworkStream stream = client.GetStream();
						StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n" };
						writer.WriteLine(request);
						writer.Flush();
						string line = new StreamReader(stream, Encoding.UTF8).ReadLine();
						if (line == null)
							throw new IOException("the server closed the connection");
						string[] reply = line.Split('\t');
						if (reply[0] != "OK")
							throw new IOException("the server refused: " + line);
						return reply;
					}
				}
				catch (Exception ex)
				{
					_lastError = "Could not contact the DG server at " + DGServer + ":" + DGServerPort + ": " + ex.Message;
					return null;
				}
			}
		}
	}
}
