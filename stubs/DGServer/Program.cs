// Stand-in for the DG application server: listens on 127.0.0.1 at the port given on the command
// line (default 1331) and answers the one-line requests of the DGClient stand-in:
//   HELLO <appID> <user> <company> <sqlServer>  ->  OK 1
//   INFO                                        ->  OK <execInfo> <readInfo>  (arguments 2 and 3, default empty)
// Fields are tab-separated. Anything else is answered with ERR.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DGServer
{
	internal class Program
	{
		private static string _execInfo = "";
		private static string _readInfo = "";

		private static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 1331;
			if (args.Length > 2)
			{
				_execInfo = args[1];
				_readInfo = args[2];
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("DGServer listening on 127.0.0.1:" + port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(Serve) { IsBackground = true }.Start(client);
			}
		}

		private static void Serve(object state)
		{
			using (TcpClient client = (TcpClient)state)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					StreamReader reader = new StreamReader(stream, Encoding.UTF8);
					StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						string[] request = line.Split('\t');
						string reply;
						switch (request[0])
						{
							case "HELLO":
								reply = "OK\t1";
								Console.WriteLine("HELLO from " + client.Client.RemoteEndPoint + ": application " + Field(request, 1) +
									", user " + Field(request, 2) + ", company " + Field(request, 3) + ", SQL server " + Field(request, 4));
								break;
							case "INFO":
								reply = "OK\t" + _execInfo + "\t" + _readInfo;
								Console.WriteLine("INFO from " + client.Client.RemoteEndPoint);
								break;
							default:
								reply = "ERR\tunknown request";
								Console.WriteLine("unknown request from " + client.Client.RemoteEndPoint + ": " + request[0]);
								break;
						}
						writer.WriteLine(reply);
					}
				}
				catch (IOException)
				{
				}
			}
		}

		private static string Field(string[] fields, int index)
		{
			return index < fields.Length ? fields[index] : "";
		}
	}
}
