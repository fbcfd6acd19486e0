using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AdminStudio.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port for the tests that
	/// need a catalog, and stops it when they are done.
	/// </summary>
	public sealed class SqlServerFixture : IDisposable
	{
		readonly Process _server;

		public SqlServerFixture()
		{
			Root = FindRoot();
			DataDirectory = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataDirectory);
			Port = FreePort();
			string server = Path.Combine(Root, "stubs", "SqlServer", "bin", "Debug", "SqlServerStandIn.dll");
			_server = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\"", server, Port, DataDirectory)) { UseShellExecute = false });
			WaitForPort(Port);
		}

		internal static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>Waits until a stand-in started on the port accepts connections.</summary>
		internal static void WaitForPort(int port)
		{
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", port))
						break;
				}
				catch (SocketException) when (attempt < 100)
				{
					Thread.Sleep(100);
				}
			}
		}

		public string Root { get; }

		public string DataDirectory { get; }

		public int Port { get; }

		/// <summary>A catalog connection string as the settings file keeps it.</summary>
		public string ConnectionString(string database)
		{
			return string.Format("PROVIDER=SQLNCLI11;Data Source=127.0.0.1,{0};Initial Catalog={1};User ID=sa;Password=x", Port, database);
		}

		internal static string FindRoot()
		{
			var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!File.Exists(Path.Combine(folder.FullName, "AdminStudio.slnx")))
				folder = folder.Parent;
			return folder.FullName;
		}

		public void Dispose()
		{
			if (!_server.HasExited)
				_server.Kill();
			_server.WaitForExit();
			Directory.Delete(DataDirectory, true);
		}
	}
}
