// Stand-in for Microsoft SQL Server: a small server that speaks TDS on 127.0.0.1 and keeps each
// database as a SQLite file. This file holds the program start and the list of databases.
// Usage: SqlServerStandIn <port> <dataDir>   (SQLSTANDIN_TRACE=1 logs batches, RPCs and the SQLite text
// to stderr; SQLSTANDIN_DUMP=1 also dumps each response in hex)
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2 || !int.TryParse(args[0], out int port))
			{
				Console.Error.WriteLine("usage: SqlServerStandIn <port> <dataDir>");
				return 2;
			}
			var server = new Server(Path.GetFullPath(args[1]));
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port + ", data in " + server.DataDir);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				var thread = new Thread(() => new TdsConnection(server, client).Run()) { IsBackground = true };
				thread.Start();
			}
		}
	}

	/// <summary>The databases (one SQLite file each, master included) and the open connections.</summary>
	public sealed class Server
	{
		public readonly string DataDir;
		public readonly object Lock = new object();
		public readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";
		readonly Dictionary<string, int> generations = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, int> routineVersions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		readonly List<TdsConnection> connections = new List<TdsConnection>();
		static readonly string[] SystemDbs = { "master", "tempdb", "model", "msdb" };

		public Server(string dataDir)
		{
			DataDir = dataDir;
			Directory.CreateDirectory(dataDir);
			if (!File.Exists(PathOf("master")))
				Session.CreateDatabaseFile(PathOf("master"));
		}

		public string PathOf(string db) => Path.Combine(DataDir, db + ".sqlite");

		/// <summary>Name of an existing database as stored (case-insensitive lookup), or null.</summary>
		public string Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			return ListDatabases().Select(d => d.Name).FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
		}

		public List<(string Name, int Id, DateTime Created)> ListDatabases()
		{
			var list = new List<(string, int, DateTime)>();
			for (int i = 0; i < SystemDbs.Length; i++)
				list.Add((SystemDbs[i], i + 1, new DateTime(2003, 4, 8)));
			var files = Directory.GetFiles(DataDir, "*.sqlite").Select(f => Path.GetFileNameWithoutExtension(f))
				.Where(n => !SystemDbs.Contains(n, StringComparer.OrdinalIgnoreCase)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase);
			int id = SystemDbs.Length + 1;
			foreach (string n in files)
				list.Add((n, id++, File.GetCreationTime(PathOf(n))));
			return list;
		}

		public int Generation(string db)
		{
			lock (Lock)
				return generations.TryGetValue(db, out int g) ? g : 0;
		}

		public int RoutineVersion(string db)
		{
			lock (Lock)
				return routineVersions.TryGetValue(db, out int v) ? v : 0;
		}

		public void RoutinesChanged(string db)
		{
			lock (Lock)
				routineVersions[db] = RoutineVersion(db) + 1;
		}

		public void CreateDatabase(string name)
		{
			if (name.Length == 0 || name.Length > 128 || name.IndexOfAny(new[] { '/', '\\', '\0', ':' }) >= 0 || name.StartsWith("."))
				throw new TsqlError(102, "Incorrect database name '" + name + "'.");
			lock (Lock)
			{
				if (Find(name) != null)
					throw new TsqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
				Session.CreateDatabaseFile(PathOf(name));
				generations[name] = Generation(name) + 1;
			}
		}

		/// <summary>Deletes the file; other connections using the database are closed, as ROLLBACK IMMEDIATE would.</summary>
		public void DropDatabase(string name, TdsConnection self)
		{
			List<TdsConnection> victims;
			lock (Lock)
			{
				string found = Find(name);
				if (found == null || SystemDbs.Contains(found, StringComparer.OrdinalIgnoreCase))
					throw new TsqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
				if (self.Session.Database.Equals(found, StringComparison.OrdinalIgnoreCase))
					throw new TsqlError(3702, "Cannot drop database \"" + found + "\" because it is currently in use.");
				victims = connections.Where(c => c != self && c.Session != null && c.Session.Database.Equals(found, StringComparison.OrdinalIgnoreCase)).ToList();
				generations[found] = Generation(found) + 1;
				foreach (string suffix in new[] { "", "-wal", "-shm", "-journal" })
					File.Delete(PathOf(found) + suffix);
			}
			foreach (TdsConnection c in victims)
				c.Kill();
		}

		public void Register(TdsConnection c)
		{
			lock (Lock)
				connections.Add(c);
		}

		public void Unregister(TdsConnection c)
		{
			lock (Lock)
				connections.Remove(c);
		}
	}

	/// <summary>An error that goes back to the client as an ERROR token (SqlException on its side).</summary>
	public sealed class TsqlError : Exception
	{
		public readonly int Number;
		public readonly byte Class;

		public TsqlError(int number, string message, byte cls = 16) : base(message)
		{
			Number = number;
			Class = cls;
		}
	}
}
