// Stand-in for Microsoft SQL Server: one connection's state and the T-SQL interpreter (batches,
// IF/WHILE/BEGIN..END/TRY..CATCH, variables, transactions, USE, CREATE/DROP DATABASE, DDL, and
// stored procedures and scalar functions kept in the database file and run here).
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	public sealed class Var
	{
		public string Type;
		public object Value;
	}

	public sealed class Arg
	{
		public string Name;
		public object Value;
		public string Type;
		public bool Output, IsDefault;
		public string OutVar;
		public object OutValue;
		public string OutType;
	}

	public sealed class Session
	{
		enum Flow { Normal, Break, Continue, Return }

		public readonly Server Server;
		readonly TdsConnection conn;
		TdsWriter W => conn.W;
		public string Database;
		public readonly string User;
		public readonly int Spid;
		public long? LastIdentity;
		public long RowCount;
		public int TranCount;
		public int Depth;
		public TsqlError LastError;
		bool noCount;
		int fnDepth;
		object returnValue;
		byte[] tranDesc = new byte[8];
		long tranId;
		string tranName;
		readonly List<string> savepoints = new List<string>();
		SqliteConnection db;
		int dbGen = -1, routineVer = -1;
		Dictionary<string, Var> vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Code> codeCache = new Dictionary<string, Code>();
		static int nextSpid = 51;

		public Session(Server server, TdsConnection conn, string database, string user)
		{
			Server = server;
			this.conn = conn;
			Database = database;
			User = user;
			Spid = Interlocked.Increment(ref nextSpid);
		}

		public string VarType(string name) => vars.TryGetValue(name, out Var v) ? v.Type : null;

		// ---- database files ----

		public static void CreateDatabaseFile(string path)
		{
			using var c = new SqliteConnection("Data Source=" + path + ";Pooling=False");
			c.Open();
			Exec(c, "PRAGMA journal_mode=WAL");
			Exec(c, "CREATE TABLE IF NOT EXISTS __ss_identity (tbl TEXT PRIMARY KEY COLLATE NOCASE, col TEXT, type TEXT, seed INTEGER, incr INTEGER)");
			Exec(c, "CREATE TABLE IF NOT EXISTS __ss_routines (name TEXT PRIMARY KEY COLLATE NOCASE, kind TEXT, params TEXT, returns TEXT, body TEXT)");
		}

		static object Exec(SqliteConnection c, string sql, params object[] args)
		{
			using var cmd = c.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < args.Length; i++)
				cmd.Parameters.AddWithValue("$" + i, args[i] ?? DBNull.Value);
			object r = cmd.ExecuteScalar();
			return r is DBNull ? null : r;
		}

		object Meta(string sql, params object[] args) => Exec(db, sql, args);

		void EnsureDb()
		{
			if (db == null || dbGen != Server.Generation(Database))
			{
				string found = Server.Find(Database);
				if (found == null)
					throw new TsqlError(911, "Database '" + Database + "' does not exist. Make sure that the name is entered correctly.");
				db?.Dispose();
				TranCount = 0;
				savepoints.Clear();
				dbGen = Server.Generation(found);
				Database = found;
				if (!File.Exists(Server.PathOf(found)))
					CreateDatabaseFile(Server.PathOf(found));
				db = new SqliteConnection("Data Source=" + Server.PathOf(found) + ";Pooling=False");
				db.Open();
				Meta("PRAGMA busy_timeout=30000");
				Meta("PRAGMA foreign_keys=ON");
				BuiltIns();
				routineVer = -1;
			}
			if (routineVer != Server.RoutineVersion(Database))
			{
				routineVer = Server.RoutineVersion(Database);
				codeCache.Clear();
				var names = new List<string>();
				using (var cmd = db.CreateCommand())
				{
					cmd.CommandText = "SELECT name FROM __ss_routines WHERE kind = 'FN'";
					using var r = cmd.ExecuteReader();
					while (r.Read())
						names.Add(r.GetString(0));
				}
				foreach (string name in names)
					db.CreateFunction<object>(name, (object[] a) => CallFunction(name, a));
			}
		}

		public void Close()
		{
			db?.Dispose();
			db = null;
		}

		public void Reset(string loginDb, bool keepTran)
		{
			if (!keepTran && TranCount > 0 && db != null)
			{
				Meta("ROLLBACK");
				TranCount = 0;
				savepoints.Clear();
			}
			if (!Database.Equals(loginDb, StringComparison.OrdinalIgnoreCase) && TranCount == 0)
			{
				Database = loginDb;
				db?.Dispose();
				db = null;
			}
			noCount = false;
			LastIdentity = null;
			LastError = null;
		}

		void BuiltIns()
		{
			var inv = CultureInfo.InvariantCulture;
			void F(string name, Func<object[], object> f) => db.CreateFunction(name, f);
			static string S(object o) => o == null || o is DBNull ? null : Convert.ToString(o, CultureInfo.InvariantCulture);
			static long L(object o) => Convert.ToInt64(o, CultureInfo.InvariantCulture);
			static string Name(object o) => Regex.Replace(S(o) ?? "", @"^.*?([^.\[\]]+)\]?$", "$1").Trim('[', ']');
			F("tsql_len", (object[] a) => S(a[0])?.TrimEnd(' ').Length);
			// DATALENGTH here counts every string as two bytes a character and gives 8 for any
			// other non-null, non-binary value, where SQL Server gives one byte a character for
			// varchar and 4 for an int.
			F("tsql_datalength", (object[] a) => a[0] is byte[] b ? b.Length : a[0] is string s ? s.Length * 2 : a[0] is DBNull ? null : (object)8);
			F("tsql_left", (object[] a) => S(a[0]) is string s ? s.Substring(0, (int)Math.Clamp(L(a[1]), 0, s.Length)) : null);
			F("tsql_right", (object[] a) => S(a[0]) is string s ? s.Substring(s.Length - (int)Math.Clamp(L(a[1]), 0, s.Length)) : null);
			F("tsql_replicate", (object[] a) => S(a[0]) is string s ? string.Concat(Enumerable.Repeat(s, (int)Math.Max(0, L(a[1])))) : null);
			F("tsql_space", (object[] a) => new string(' ', (int)Math.Max(0, L(a[0]))));
			// STR here ignores a third (decimals) argument and pads a longer result without
			// cutting it, where SQL Server rounds to that many decimals and returns asterisks when
			// the number does not fit the length.
			F("tsql_str", (object[] a) => a[0] is DBNull ? null : Convert.ToDouble(a[0], inv).ToString("0", inv).PadLeft(a.Length > 1 ? (int)L(a[1]) : 10));
			F("tsql_charindex", (object[] a) =>
			{
				string find = S(a[0]), s = S(a[1]);
				if (find == null || s == null) return null;
				int start = a.Length > 2 ? (int)Math.Max(1, L(a[2])) - 1 : 0;
				return start > s.Length ? 0L : s.IndexOf(find, start, StringComparison.OrdinalIgnoreCase) + 1L;
			});
			F("tsql_isnumeric", (object[] a) => a[0] is long || a[0] is double || double.TryParse(S(a[0]), NumberStyles.Float, inv, out _) ? 1L : 0L);
			F("tsql_ceiling", (object[] a) => a[0] is DBNull ? null : (object)Math.Ceiling(Convert.ToDouble(a[0], inv)));
			F("tsql_floor", (object[] a) => a[0] is DBNull ? null : (object)Math.Floor(Convert.ToDouble(a[0], inv)));
			F("tsql_dt", (object[] a) => a[0] is string s && DateTime.TryParse(s, inv, DateTimeStyles.AllowWhiteSpaces, out DateTime d) ? Values.Format(d) : a[0] is DBNull ? null : a[0]);
			F("tsql_bit", (object[] a) => a[0] is string s ? (s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) ? 0L : s)
				: a[0] is double d ? (d != 0 ? 1L : 0L) : a[0] is long l ? (l != 0 ? 1L : 0L) : a[0] is DBNull ? null : a[0]);
			F("tsql_guid", (object[] a) => a[0] is string s && Guid.TryParse(s, out Guid g) ? Values.ToStorage(g) : a[0] is byte[] b && b.Length == 16 ? Values.ToStorage(new Guid(b)) : a[0] is DBNull ? null : a[0]);
			F("tsql_getdate", (object[] a) => Values.Format(DateTime.Now));
			F("tsql_getutcdate", (object[] a) => Values.Format(DateTime.UtcNow));
			F("tsql_newid", (object[] a) => Guid.NewGuid().ToString("D").ToUpperInvariant());
			F("tsql_typename", (object[] a) => S(a[0]) is string s ? (s == "INTEGER" ? "int" : Values.BaseType(s)) : null);
			F("tsql_typelen", (object[] a) =>
			{
				var m = Regex.Match(S(a[0]) ?? "", @"^n?(var)?char\((-?\d+)\)", RegexOptions.IgnoreCase);
				return m.Success ? long.Parse(m.Groups[2].Value) : (object)null;
			});
			F("tsql_object_id", (object[] a) => ObjectId(Name(a[0]), a.Length > 1 ? S(a[1])?.Trim().ToUpperInvariant() : null));
			F("tsql_objectproperty", (object[] a) =>
			{
				if (a[0] is DBNull) return null;
				long id = L(a[0]);
				string kind = id >= 1000000 ? (string)Meta("SELECT kind FROM __ss_routines WHERE rowid = $0", id - 1000000)
					: (string)Meta("SELECT CASE type WHEN 'table' THEN 'U' ELSE 'V' END FROM sqlite_master WHERE rowid = $0", id);
				if (kind == null) return null;
				string p = S(a[1])?.ToLowerInvariant();
				return (p == "isusertable" && kind == "U") || (p == "isprocedure" && kind == "P") || (p == "isview" && kind == "V") || (p == "isscalarfunction" && kind == "FN") ? 1L : 0L;
			});
			F("tsql_columnproperty", (object[] a) =>
			{
				if (a[0] is DBNull || a[1] is DBNull) return null;
				string table = (string)Meta("SELECT name FROM sqlite_master WHERE type IN ('table','view') AND rowid = $0", L(a[0]));
				if (table == null || Meta("SELECT 1 FROM pragma_table_info($0) WHERE name = $1 COLLATE NOCASE", table, S(a[1])) == null) return null;
				if (S(a[2])?.ToLowerInvariant() != "isidentity") return null;
				return Meta("SELECT 1 FROM __ss_identity WHERE tbl = $0 AND col = $1 COLLATE NOCASE", table, S(a[1])) != null ? 1L : 0L;
			});
			F("tsql_ident_seed", (object[] a) => Meta("SELECT seed FROM __ss_identity WHERE tbl = $0", Name(a[0])));
			F("tsql_ident_incr", (object[] a) => Meta("SELECT incr FROM __ss_identity WHERE tbl = $0", Name(a[0])));
			F("tsql_ident_current", (object[] a) => Meta("SELECT seq FROM sqlite_sequence WHERE name = $0 COLLATE NOCASE", Name(a[0])));
			F("tsql_db_id", (object[] a) =>
			{
				string n = a.Length == 0 ? Database : S(a[0]);
				return Server.ListDatabases().Where(d => d.Name.Equals(n, StringComparison.OrdinalIgnoreCase)).Select(d => (object)(long)d.Id).FirstOrDefault();
			});
			F("tsql_db_name", (object[] a) => a.Length == 0 ? Database : Server.ListDatabases().Where(d => d.Id == L(a[0])).Select(d => d.Name).FirstOrDefault());
			F("tsql_dateadd", (object[] a) =>
			{
				if (a[1] is DBNull || a[2] is DBNull) return null;
				var d = (DateTime)Values.Convert(a[2], new ColType { Kind = Kind.DateTime });
				double n = Convert.ToDouble(a[1], inv);
				switch (Part(S(a[0])))
				{
					case "year": return Values.Format(d.AddYears((int)n));
					case "month": return Values.Format(d.AddMonths((int)n));
					case "day": return Values.Format(d.AddDays((int)n));
					case "week": return Values.Format(d.AddDays(7 * (int)n));
					case "hour": return Values.Format(d.AddHours((int)n));
					case "minute": return Values.Format(d.AddMinutes((int)n));
					case "second": return Values.Format(d.AddSeconds((int)n));
					default: return Values.Format(d.AddMilliseconds((int)n));
				}
			});
			F("tsql_datediff", (object[] a) =>
			{
				if (a[1] is DBNull || a[2] is DBNull) return null;
				var dt = new ColType { Kind = Kind.DateTime };
				var x = (DateTime)Values.Convert(a[1], dt);
				var y = (DateTime)Values.Convert(a[2], dt);
				switch (Part(S(a[0])))
				{
					case "year": return (long)(y.Year - x.Year);
					case "month": return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
					case "day": return (long)(y.Date - x.Date).TotalDays;
					case "week": return (long)((y.Date - x.Date).TotalDays / 7);
					// Hour, minute, second and millisecond differences are truncated elapsed time
					// here, and week divides the days by seven, where SQL Server counts boundaries
					// crossed: 10:59 to 11:01 gives 0 hours here and 1 in SQL Server.
					case "hour": return (long)(y - x).TotalHours;
					case "minute": return (long)(y - x).TotalMinutes;
					case "second": return (long)(y - x).TotalSeconds;
					default: return (long)(y - x).TotalMilliseconds;
				}
			});
			Func<string, object, object> datePart = (part, v) =>
			{
				if (v is DBNull) return null;
				var d = (DateTime)Values.Convert(v, new ColType { Kind = Kind.DateTime });
				switch (Part(part))
				{
					case "year": return (long)d.Year;
					case "month": return (long)d.Month;
					case "day": return (long)d.Day;
					case "hour": return (long)d.Hour;
					case "minute": return (long)d.Minute;
					case "second": return (long)d.Second;
					// Sunday is always 1, as under SQL Server's US English default, but SET
					// DATEFIRST has no effect here.
					case "weekday": return (long)d.DayOfWeek + 1;
					case "dayofyear": return (long)d.DayOfYear;
					default: return (long)d.Millisecond;
				}
			};
			F("tsql_datepart", (object[] a) => datePart(S(a[0]), a[1]));
			F("tsql_year", (object[] a) => datePart("year", a[0]));
			F("tsql_month", (object[] a) => datePart("month", a[0]));
			F("tsql_day", (object[] a) => datePart("day", a[0]));
		}

		static string Part(string p)
		{
			switch (p)
			{
				case "yy": case "yyyy": case "year": return "year";
				case "mm": case "m": case "month": return "month";
				// dy and y map to day here, so DATEPART(dy, x) gives the day of the month where
				// SQL Server gives the day of the year; quarter and other unlisted parts fall
				// through to millisecond.
				case "dd": case "d": case "day": case "dy": case "y": return "day";
				case "wk": case "ww": case "week": return "week";
				case "hh": case "hour": return "hour";
				case "mi": case "n": case "minute": return "minute";
				case "ss": case "s": case "second": return "second";
				case "dw": case "weekday": return "weekday";
				case "dayofyear": return "dayofyear";
				default: return "millisecond";
			}
		}

		object ObjectId(string name, string type)
		{
			if (name.StartsWith("#"))
				return Meta("SELECT rowid FROM sqlite_temp_master WHERE type = 'table' AND name = $0 COLLATE NOCASE", name);
			object id = type == null || type == "U" || type == "V"
				? Meta("SELECT rowid FROM sqlite_master WHERE type IN ('table','view') AND name = $0 COLLATE NOCASE AND ($1 IS NULL OR $1 = CASE type WHEN 'table' THEN 'U' ELSE 'V' END)", name, type)
				: null;
			if (id == null && type != "U" && type != "V")
			{
				object rid = Meta("SELECT rowid FROM __ss_routines WHERE name = $0 AND ($1 IS NULL OR $1 = kind)", name, type);
				id = rid == null ? null : (object)(1000000 + (long)rid);
			}
			return id;
		}

		// ---- requests ----

		public void ExecuteBatch(string text)
		{
			if (Server.Trace)
				Console.Error.WriteLine("[" + Spid + " batch] " + text);
			// SQL Server itself rejects GO, which only client tools split on; here each part runs
			// as its own batch with fresh variables, and a count after GO is matched but the part
			// still runs once.
			foreach (string part in Regex.Split(text, @"^[ \t]*GO[ \t]*(?:\d+[ \t]*)?\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
			{
				if (part.Trim().Length == 0)
					continue;
				vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
				Depth = 0;
				fnDepth = 0;
				try
				{
					EnsureDb();
					var code = new Code(part);
					foreach (Stmt st in code.Stmts)
						if (Exec(code, st) == Flow.Return)
							break;
				}
				catch (TsqlError e)
				{
					// Any error here ends the whole request, later GO parts included, without
					// rolling back an open transaction; SQL Server ends only the statement for
					// many errors, such as a duplicate key, and goes on with the next one.
					Fail(e);
					W.Done(0xFD, 0x02, 0, 0);
					return;
				}
			}
		}

		void Fail(TsqlError e)
		{
			LastError = e;
			if (Server.Trace)
				Console.Error.WriteLine("[" + Spid + " error " + e.Number + "] " + e.Message);
			W.Error(e);
		}

		public void ExecuteRpc(List<RpcCall> calls)
		{
			foreach (RpcCall call in calls)
			{
				if (Server.Trace)
					Console.Error.WriteLine("[" + Spid + " rpc] " + (call.Name ?? "#" + call.ProcId) + " " + string.Join(", ", call.Params.Select(p => p.Name + "=" + p.Value)));
				vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
				Depth = 0;
				fnDepth = 0;
				var args = call.Params.Select(p => new Arg { Name = p.Name.Length == 0 ? null : p.Name, Value = p.Value, Type = p.Type, Output = p.IsOutput }).ToList();
				try
				{
					EnsureDb();
					// Procedure id 10 is sp_executesql in TDS; other special ids that SQL Server
					// accepts, such as sp_prepare or sp_execute, fail here with 2812.
					if (call.Name == null && call.ProcId != 10)
						throw new TsqlError(2812, "The SQL Server stand-in supports only sp_executesql among the special RPC procedures (id " + call.ProcId + ").");
					int status = CallProc(call.Name ?? "sp_executesql", args);
					W.ReturnStatus(status);
					for (int i = 0; i < args.Count; i++)
					{
						if (!args[i].Output)
							continue;
						ColType ct = (Values.ForType(args[i].OutType ?? args[i].Type) ?? new ColType { Infer = true }).Copy(null);
						var row = new List<object[]> { new[] { Values.ToStorage(args[i].OutValue) } };
						Values.Finish(new List<ColType> { ct }, row);
						W.ReturnValue(i, call.Params[i].Name, ct, row[0][0]);
					}
					W.Done(0xFE, 0, 0, 0);
				}
				catch (TsqlError e)
				{
					Fail(e);
					W.Done(0xFE, 0x02, 0, 0);
				}
			}
		}

		// ---- transactions ----

		public void BeginTran(string name = null)
		{
			EnsureDb();
			if (TranCount++ > 0)
				return;
			// BEGIN IMMEDIATE takes SQLite's write lock on the whole database file at once, so a
			// second connection's BEGIN TRAN waits up to the 30-second busy timeout and then fails
			// with 1222, where SQL Server locks only what is touched.
			Meta("BEGIN IMMEDIATE");
			tranName = name;
			savepoints.Clear();
			tranDesc = BitConverter.GetBytes(((long)Spid << 32) | (uint)++tranId);
			W.EnvChange(8, tranDesc, new byte[0]);
		}

		public void CommitTran(bool all)
		{
			if (TranCount == 0)
				throw new TsqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			TranCount = all ? 0 : TranCount - 1;
			if (TranCount > 0)
				return;
			Meta("COMMIT");
			savepoints.Clear();
			W.EnvChange(9, new byte[0], tranDesc);
		}

		/// <summary>ROLLBACK [TRAN name]: a savepoint's name rolls back to it (SQLite ROLLBACK TO) and keeps the
		/// transaction open; no name or the BEGIN TRAN name rolls back the whole transaction.</summary>
		public void RollbackTran(string name = null)
		{
			if (TranCount == 0)
				throw new TsqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			if (!string.IsNullOrEmpty(name))
			{
				int at = savepoints.LastIndexOf(name);
				if (at >= 0)
				{
					Meta("ROLLBACK TO " + Translator.Quote(name));
					savepoints.RemoveRange(at + 1, savepoints.Count - at - 1);
					return;
				}
				if (name != tranName)
					throw new TsqlError(6401, "Cannot roll back " + name + ". No transaction or savepoint of that name was found.");
			}
			TranCount = 0;
			Meta("ROLLBACK");
			savepoints.Clear();
			W.EnvChange(10, new byte[0], tranDesc);
		}

		/// <summary>SAVE TRAN name: a SQLite savepoint inside the open transaction; names may repeat (the latest counts).</summary>
		public void SaveTran(string name)
		{
			if (TranCount == 0)
				throw new TsqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
			Meta("SAVEPOINT " + Translator.Quote(name));
			savepoints.Add(name);
		}

		/// <summary>The name after BEGIN/SAVE/ROLLBACK [TRAN|TRANSACTION|WORK], a word or a variable; null if none.</summary>
		string TranNameOf(Code c, int s, int e)
		{
			int k = s + 1;
			if (c.Up(k) == "DISTRIBUTED")
				k++;
			if (c.Up(k) == "TRAN" || c.Up(k) == "TRANSACTION" || c.Up(k) == "WORK")
				k++;
			if (k >= e || c.Up(k) == "WITH")
				return null;
			if (c.T[k].T == TT.Var)
				return Convert.ToString(Eval(c, k, k + 1), CultureInfo.InvariantCulture);
			return c.T[k].S;
		}

		// ---- statements ----

		void Done(int curCmd, long count, bool withCount)
		{
			if (fnDepth > 0)
				return;
			W.Done(Depth == 0 ? (byte)0xFD : (byte)0xFF, withCount && (!noCount || curCmd == 0xC1) ? 0x10 : 0, curCmd, count);
		}

		/// <summary>
		/// MERGE INTO target USING (source) AS alias ON condition WHEN MATCHED THEN UPDATE SET ...
		/// WHEN NOT MATCHED THEN INSERT (...) VALUES (...), as the UPDATE of the matched rows and the
		/// INSERT when none matches (SQLite has no MERGE).
		/// </summary>
		static string Merge(Code c, int s, int e)
		{
			int Find(int from, params string[] words)
			{
				for (int i = from; i < e; i++)
					if (c.T[i].T == TT.LP) i = c.Close(i);
					else if (words.Select((w, k) => c.Up(i + k) == w).All(x => x)) return i;
				return -1;
			}
			// Only one WHEN MATCHED THEN UPDATE and one WHEN NOT MATCHED THEN INSERT are handled,
			// run as two statements with their own row counts; SQL Server's MERGE is one statement
			// and also takes AND conditions, DELETE, NOT MATCHED BY SOURCE and OUTPUT.
			int target = c.Up(s + 1) == "INTO" ? s + 2 : s + 1, usingAt = Find(target, "USING"), on = Find(usingAt, "ON");
			int matched = Find(on, "WHEN", "MATCHED"), notMatched = Find(on, "WHEN", "NOT", "MATCHED");
			int conditionEnd = new[] { matched, notMatched }.Where(i => i > 0).Min();
			string table = c.Source(target, usingAt), source = c.Source(usingAt + 1, on), condition = c.Source(on + 1, conditionEnd);
			string Clause(int at) => at < 0 ? null : c.Source(Find(at, "THEN") + 1, new[] { matched, notMatched, e }.Where(i => i > at).Min());
			var sql = new System.Text.StringBuilder();
			string update = Clause(matched), insert = Clause(notMatched);
			if (update != null)
				sql.AppendFormat("UPDATE {0} {1} WHERE EXISTS (SELECT 1 FROM {2} WHERE {3});\n", table, update.Substring("UPDATE".Length), source, condition);
			if (insert != null)
			{
				var ins = new Code(insert);
				int values = Enumerable.Range(0, ins.T.Count).First(i => ins.Up(i) == "VALUES");
				sql.AppendFormat("INSERT INTO {0} {1} SELECT {2} FROM {3} WHERE NOT EXISTS (SELECT 1 FROM {0} WHERE {4});", table, ins.Source(1, values),
					ins.Source(values + 2, ins.Close(values + 1)), source, condition);
			}
			return sql.ToString();
		}

		Flow ExecList(Code c, List<Stmt> list)
		{
			foreach (Stmt st in list)
			{
				Flow f = Exec(c, st);
				if (f != Flow.Normal)
					return f;
			}
			return Flow.Normal;
		}

		Flow Exec(Code c, Stmt st)
		{
			try
			{
				return Run(c, st);
			}
			catch (SqliteException e)
			{
				throw Map(e);
			}
		}

		Flow Run(Code c, Stmt st)
		{
			List<Tok> t = c.T;
			int s = st.S, e = st.E;
			switch (st.Kind)
			{
				case "BLOCK":
					return ExecList(c, st.Body);
				case "IF":
					if (Condition(c, st.CondS, st.CondE))
						return Exec(c, st.Then);
					return st.Else != null ? Exec(c, st.Else) : Flow.Normal;
				case "WHILE":
					while (Condition(c, st.CondS, st.CondE))
					{
						Flow f = Exec(c, st.Then);
						if (f == Flow.Break) break;
						if (f == Flow.Return) return f;
					}
					return Flow.Normal;
				case "TRY":
					try
					{
						return ExecList(c, st.Body);
					}
					catch (TsqlError err)
					{
						LastError = err;
						return ExecList(c, st.Catch);
					}
				case "BREAK": return Flow.Break;
				case "CONTINUE": return Flow.Continue;
				case "RETURN":
					returnValue = s + 1 < e ? Eval(c, s + 1, e) : null;
					return Flow.Return;
				case "DECLARE":
					Declare(c, s + 1, e);
					return Flow.Normal;
				case "SET":
					Set(c, s, e);
					return Flow.Normal;
				case "SELECT":
					if (IsAssignment(c, s, e))
						AssignSelect(c, s, e);
					else
						Sql(c, s, e, 0xC1);
					return Flow.Normal;
				case "INSERT":
				case "UPDATE":
				case "DELETE":
				case "WITH":
					Sql(c, s, e, st.Kind == "INSERT" ? 0xC3 : st.Kind == "DELETE" ? 0xC4 : st.Kind == "UPDATE" ? 0xC5 : 0xC1);
					return Flow.Normal;
				case "TRUNCATE":
					int ti = s + 2;
					string table = c.ObjectName(ref ti);
					Raw("DELETE FROM " + Translator.Quote(table));
					Meta("UPDATE sqlite_sequence SET seq = (SELECT seed - incr FROM __ss_identity WHERE tbl = $0) WHERE name = $0 COLLATE NOCASE", table);
					Done(0, 0, false);
					return Flow.Normal;
				case "EXEC":
				case "EXECUTE":
					ExecStatement(c, s + 1, e);
					return Flow.Normal;
				case "MERGE":
					var merge = new Code(Merge(c, s, e));
					return ExecList(merge, merge.Stmts);
				case "USE":
					int ui = s + 1;
					Use(c.ObjectName(ref ui));
					return Flow.Normal;
				case "CREATE":
				case "ALTER":
				case "DROP":
					Ddl(c, s, e);
					Done(0, 0, false);
					return Flow.Normal;
				case "ROUTINE":
					CreateRoutine(c, s, e);
					Done(0, 0, false);
					return Flow.Normal;
				case "PRINT":
					if (fnDepth == 0)
						W.Info(0, Convert.ToString(Values.Coerce(Eval(c, s + 1, e), "nvarchar"), CultureInfo.InvariantCulture) ?? "");
					return Flow.Normal;
				case "RAISERROR":
					RaiseError(c, s, e);
					return Flow.Normal;
				case "THROW":
					if (s + 1 >= e)
						throw LastError ?? new TsqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
					var ta = c.Split(s + 1, e);
					throw new TsqlError(Convert.ToInt32(Eval(c, ta[0].S, ta[0].E)), Convert.ToString(Eval(c, ta[1].S, ta[1].E)));
				case "BEGIN":
					BeginTran(TranNameOf(c, s, e));
					return Flow.Normal;
				case "COMMIT":
					CommitTran(false);
					return Flow.Normal;
				case "ROLLBACK":
					RollbackTran(TranNameOf(c, s, e));
					return Flow.Normal;
				case "SAVE":
					SaveTran(TranNameOf(c, s, e) ?? throw new TsqlError(102, "Incorrect syntax near 'SAVE'.", 15));
					return Flow.Normal;
				// These change nothing here and only send DONE; permissions are not kept.
				case "GRANT":
				case "DENY":
				case "REVOKE":
				case "DBCC":
				case "CHECKPOINT":
					Done(0, 0, false);
					return Flow.Normal;
				default:
					// A procedure name alone at the start of a batch runs the procedure.
					if (s == 0 && (t[s].T == TT.Word || t[s].T == TT.Id) && !Parser.IsStarter(t[s].U ?? ""))
					{
						ExecStatement(c, s, e);
						return Flow.Normal;
					}
					throw new TsqlError(102, "Incorrect syntax near '" + t[s].S + "'.");
			}
		}

		static readonly Regex Constraint = new Regex(@"^(\w+) constraint failed: (.*)$");

		TsqlError Map(SqliteException e)
		{
			string msg = e.Message;
			var m = Regex.Match(msg, @"SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
			if (m.Success) msg = m.Groups[1].Value;
			// Messages are shorter than SQL Server's, and a primary key violation, which SQLite
			// reports as a UNIQUE constraint failure, comes back as a UNIQUE KEY violation.
			if (msg.StartsWith("no such table: ")) return new TsqlError(208, "Invalid object name '" + msg.Substring(15) + "'.");
			if (msg.StartsWith("no such column: ")) return new TsqlError(207, "Invalid column name '" + msg.Substring(16) + "'.");
			if (msg.StartsWith("no such function: ")) return new TsqlError(195, "'" + msg.Substring(18) + "' is not a recognized built-in function name.");
			if (msg.StartsWith("FOREIGN KEY constraint failed"))
				return new TsqlError(547, "The statement conflicted with a FOREIGN KEY constraint.");
			var cm = Constraint.Match(msg);
			if (cm.Success && cm.Groups[1].Value == "UNIQUE")
				return new TsqlError(2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key (" + cm.Groups[2].Value + ").", 14);
			if (cm.Success && cm.Groups[1].Value == "NOT NULL")
			{
				string[] tc = cm.Groups[2].Value.Split('.');
				return new TsqlError(515, "Cannot insert the value NULL into column '" + tc.Last() + "', table '" + Database + ".dbo." + tc[0] + "'; column does not allow nulls.");
			}
			if (msg.Contains("already exists")) return new TsqlError(2714, "There is already an object named " + Regex.Replace(msg, @"^\w+ (.*) already exists$", "'$1'").Replace("\"", "") + " in the database.");
			if (msg.Contains("syntax error")) return new TsqlError(102, "Incorrect syntax (" + msg + ").", 15);
			if (e.SqliteErrorCode == 5 || e.SqliteErrorCode == 6) return new TsqlError(1222, "Lock request time out period exceeded (" + msg + ").");
			// Unmapped SQLite errors come back as number 50000, the number SQL Server gives user
			// messages raised with RAISERROR.
			return new TsqlError(50000, msg);
		}

		// ---- expressions and SQL ----

		SqliteCommand Command(string sql, Translator tr)
		{
			EnsureDb();
			var cmd = db.CreateCommand();
			cmd.CommandText = sql;
			foreach (string v in tr.Vars)
			{
				if (!vars.TryGetValue(v, out Var var))
					throw new TsqlError(137, "Must declare the scalar variable \"" + v + "\".", 15);
				cmd.Parameters.AddWithValue(v, var.Value ?? DBNull.Value);
			}
			if (Server.Trace)
				Console.Error.WriteLine("[" + Spid + " sqlite] " + sql);
			return cmd;
		}

		object Scalar(string sql, Translator tr)
		{
			using var cmd = Command(sql, tr);
			object r = cmd.ExecuteScalar();
			return r is DBNull ? null : r;
		}

		void Raw(string sql) => Scalar(sql, new Translator(new Code(""), this));

		object Eval(Code c, int s, int e)
		{
			var tr = new Translator(c, this);
			return Scalar("SELECT " + tr.Expr(s, e), tr);
		}

		bool Condition(Code c, int s, int e)
		{
			var tr = new Translator(c, this);
			return Convert.ToInt64(Scalar("SELECT CASE WHEN " + tr.Expr(s, e) + " THEN 1 ELSE 0 END", tr)) == 1;
		}

		void Sql(Code c, int s, int e, int curCmd)
		{
			var tr = new Translator(c, this);
			string sql = tr.Expr(s, e);
			var unnamed = new HashSet<int>();
			var hints = c.T[s].U == "SELECT" ? tr.SelectHints(s, e, unnamed) : new Dictionary<int, ColType>();
			using var cmd = Command(sql, tr);
			using var r = cmd.ExecuteReader();
			if (r.FieldCount == 0)
			{
				while (r.NextResult()) { }
				RowCount = Math.Max(0, r.RecordsAffected);
				if (curCmd == 0xC3 && RowCount > 0)
				{
					int k = s + 1;
					if (c.Up(k) == "INTO") k++;
					string table = c.ObjectName(ref k);
					LastIdentity = Meta("SELECT 1 FROM __ss_identity WHERE tbl = $0", table) != null ? (long?)Meta("SELECT last_insert_rowid()") : null;
				}
				Done(curCmd, RowCount, true);
				return;
			}
			if (fnDepth > 0)
				throw new TsqlError(444, "Select statements included within a function cannot return data to a client.");
			var cols = new List<ColType>();
			var rows = new List<object[]>();
			while (r.Read())
			{
				var row = new object[r.FieldCount];
				for (int i = 0; i < row.Length; i++)
					row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
				if (rows.Count == 0)
					cols = Columns(r, hints, unnamed);
				rows.Add(row);
			}
			if (rows.Count == 0)
				cols = Columns(r, hints, unnamed);
			Values.Finish(cols, rows);
			RowCount = rows.Count;
			W.ColMetadata(cols);
			foreach (object[] row in rows)
				W.Row(cols, row);
			Done(curCmd, rows.Count, true);
		}

		static List<ColType> Columns(SqliteDataReader r, Dictionary<int, ColType> hints, HashSet<int> unnamed)
		{
			var cols = new List<ColType>();
			for (int i = 0; i < r.FieldCount; i++)
			{
				string decl = null;
				try { decl = r.GetDataTypeName(i); } catch (Exception) { }
				ColType ct = hints.TryGetValue(i, out ColType h) ? h
					: decl is "INTEGER" or "REAL" or "TEXT" or "BLOB" or null ? null : Values.ForType(decl);
				cols.Add((ct ?? new ColType { Infer = true }).Copy(unnamed.Contains(i) ? "" : r.GetName(i)));
			}
			return cols;
		}

		bool IsAssignment(Code c, int s, int e)
		{
			int j = s + 1;
			if (c.Up(j) == "TOP") j = c.T[j + 1].T == TT.LP ? c.Close(j + 1) + 1 : j + 2;
			return j + 1 < e && c.T[j].T == TT.Var && !c.T[j].S.StartsWith("@@") && c.IsOp(j + 1, "=");
		}

		void AssignSelect(Code c, int s, int e)
		{
			var tr = new Translator(c, this);
			int j = s + 1;
			string limit = "";
			if (c.Up(j) == "TOP")
			{
				int end = c.T[j + 1].T == TT.LP ? c.Close(j + 1) + 1 : j + 2;
				limit = " LIMIT " + tr.Expr(j + 1, end);
				j = end;
			}
			int stop = j, depth = 0;
			for (; stop < e; stop++)
			{
				if (c.T[stop].T == TT.LP) depth++;
				else if (c.T[stop].T == TT.RP) depth--;
				else if (depth == 0 && c.T[stop].U is "FROM" or "WHERE" or "ORDER" or "GROUP") break;
			}
			var targets = new List<string>();
			var exprs = new List<string>();
			foreach (var item in c.Split(j, stop))
			{
				if (c.T[item.S].T != TT.Var || !c.IsOp(item.S + 1, "="))
					throw new TsqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
				targets.Add(c.T[item.S].S);
				exprs.Add(tr.Expr(item.S + 2, item.E));
			}
			string sql = "SELECT " + string.Join(", ", exprs) + " " + tr.Expr(stop, e) + limit;
			using var cmd = Command(sql, tr);
			using var r = cmd.ExecuteReader();
			long n = 0;
			while (r.Read())
			{
				n++;
				for (int i = 0; i < targets.Count; i++)
					Assign(targets[i], r.IsDBNull(i) ? null : r.GetValue(i));
			}
			RowCount = n;
		}

		void Assign(string name, object value)
		{
			if (!vars.TryGetValue(name, out Var v))
				throw new TsqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
			v.Value = Values.Coerce(value, v.Type);
		}

		static string TypeText(Code c, ref int k)
		{
			int start = k;
			if (k + 2 < c.T.Count && c.T[k + 1].T == TT.Dot) k += 2;
			k++;
			if (k < c.T.Count && c.T[k].T == TT.LP)
				k = c.Close(k) + 1;
			return c.Source(start, k);
		}

		void Declare(Code c, int s, int e)
		{
			foreach (var d in c.Split(s, e))
			{
				int k = d.S;
				string name = c.T[k++].S;
				if (c.Up(k) == "AS") k++;
				if (c.Up(k) == "TABLE" || c.Up(k) == "CURSOR")
					throw new TsqlError(102, "The SQL Server stand-in does not support table variables or cursors (" + name + ").");
				string type = TypeText(c, ref k);
				if (vars.ContainsKey(name))
					throw new TsqlError(134, "The variable name '" + name + "' has already been declared. Variable names must be unique within a query batch or stored procedure.", 15);
				vars[name] = new Var { Type = type };
				if (c.IsOp(k, "="))
					vars[name].Value = Values.Coerce(Eval(c, k + 1, d.E), type);
			}
		}

		void Set(Code c, int s, int e)
		{
			Tok target = c.T[s + 1];
			if (target.T == TT.Var)
			{
				string op = c.T[s + 2].S;
				object value = Eval(c, s + 3, e);
				if (op != "=")
				{
					if (!vars.TryGetValue(target.S, out Var v))
						throw new TsqlError(137, "Must declare the scalar variable \"" + target.S + "\".", 15);
					ColType ct = Values.ForType(v.Type);
					if (v.Value == null || value == null)
						value = null;
					else if (ct != null && ct.Kind == Kind.NVarChar && op == "+=")
						value = Convert.ToString(v.Value, CultureInfo.InvariantCulture) + Convert.ToString(value, CultureInfo.InvariantCulture);
					else
					{
						double a = Convert.ToDouble(v.Value, CultureInfo.InvariantCulture), b = Convert.ToDouble(value, CultureInfo.InvariantCulture);
						value = op == "+=" ? a + b : op == "-=" ? a - b : op == "*=" ? a * b : a / b;
					}
				}
				Assign(target.S, value);
			}
			else if (target.U == "NOCOUNT")
				noCount = c.Up(s + 2) == "ON";
		}

		void RaiseError(Code c, int s, int e)
		{
			int lp = s + 1;
			var args = c.Split(lp + 1, c.Close(lp)).Select(a => Eval(c, a.S, a.E)).ToList();
			string msg = Convert.ToString(args[0], CultureInfo.InvariantCulture);
			int next = 3;
			// Each format specifier becomes the next argument as plain text, ignoring width,
			// precision and type; a message number as the first argument becomes its digits, where
			// SQL Server looks the text up in sys.messages.
			msg = Regex.Replace(msg, @"%[-+ 0#]*\d*(?:\.\d+)?[sdiuxX]", m => next < args.Count ? Convert.ToString(args[next++], CultureInfo.InvariantCulture) : "(null)");
			int severity = args.Count > 1 ? Convert.ToInt32(args[1]) : 16;
			if (severity >= 11)
				throw new TsqlError(50000, msg, (byte)Math.Min(severity, 25));
			if (fnDepth == 0)
				W.Info(50000, msg);
		}

		void Use(string name)
		{
			string found = Server.Find(name);
			if (found == null)
				throw new TsqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
			// SQL Server allows USE inside an open transaction; here moving to another database
			// then is refused.
			if (TranCount > 0 && !found.Equals(Database, StringComparison.OrdinalIgnoreCase))
				throw new TsqlError(3902, "The SQL Server stand-in cannot change database inside a transaction.");
			string old = Database;
			if (!found.Equals(Database, StringComparison.OrdinalIgnoreCase))
			{
				db?.Dispose();
				db = null;
			}
			Database = found;
			EnsureDb();
			W.EnvChange(1, found, old);
			W.Info(5701, "Changed database context to '" + found + "'.");
		}

		// ---- DDL ----

		void Ddl(Code c, int s, int e)
		{
			List<Tok> t = c.T;
			string verb = t[s].U;
			int k = s + 1;
			if (c.Up(k) == "UNIQUE" || c.Up(k) == "CLUSTERED" || c.Up(k) == "NONCLUSTERED")
			{
				while (c.Up(k) != "INDEX" && k < e) k++;
			}
			string what = c.Up(k);
			var tr = new Translator(c, this);
			if (verb == "CREATE" && what == "DATABASE")
			{
				int n = k + 1;
				Server.CreateDatabase(c.ObjectName(ref n));
			}
			else if (verb == "DROP" && what == "DATABASE")
			{
				foreach (var d in c.Split(k + 1, e))
				{
					int n = d.S;
					Server.DropDatabase(c.ObjectName(ref n), conn);
				}
			}
			else if (verb == "CREATE" && what == "TABLE")
			{
				string sql = tr.CreateTable(s, e, out Translator.Identity id, out string table);
				Raw(sql);
				if (id != null)
				{
					Meta("INSERT OR REPLACE INTO __ss_identity (tbl, col, type, seed, incr) VALUES ($0, $1, $2, $3, $4)", table, id.Column, id.Type, id.Seed, id.Incr);
					Meta("INSERT INTO sqlite_sequence (name, seq) VALUES ($0, $1)", table, id.Seed - id.Incr);
				}
				NormalizeTriggers(table);
			}
			else if (verb == "CREATE" && what == "INDEX")
				Raw(tr.CreateIndex(s, e));
			else if (verb == "DROP" && (what == "TABLE" || what == "VIEW"))
			{
				k++;
				bool ifExists = c.Up(k) == "IF" && c.Up(k + 1) == "EXISTS";
				if (ifExists) k += 2;
				foreach (var d in c.Split(k, e))
				{
					int n = d.S;
					string name = c.ObjectName(ref n);
					string type = what == "TABLE" ? "U" : "V";
					if (ObjectId(name, type) == null)
					{
						if (ifExists) continue;
						throw new TsqlError(3701, "Cannot drop the " + what.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.", 11);
					}
					Raw("DROP " + what + " " + Translator.Quote(name));
					Meta("DELETE FROM __ss_identity WHERE tbl = $0", name);
				}
			}
			else if (verb == "DROP" && (what == "PROC" || what == "PROCEDURE" || what == "FUNCTION"))
			{
				k++;
				bool ifExists = c.Up(k) == "IF" && c.Up(k + 1) == "EXISTS";
				if (ifExists) k += 2;
				foreach (var d in c.Split(k, e))
				{
					int n = d.S;
					string name = c.ObjectName(ref n);
					if (Meta("DELETE FROM __ss_routines WHERE name = $0 RETURNING 1", name) == null && !ifExists)
						throw new TsqlError(3701, "Cannot drop the " + (what == "FUNCTION" ? "function" : "procedure") + " '" + name + "', because it does not exist or you do not have permission.", 11);
				}
				Server.RoutinesChanged(Database);
			}
			else if (verb == "DROP" && what == "INDEX")
			{
				foreach (var d in c.Split(k + 1, e))
				{
					int n = d.S;
					string index = c.T[n].S, table;
					if (c.Up(n + 1) == "ON") { n += 2; table = c.ObjectName(ref n); }
					else { table = index; index = c.ObjectName(ref n); }
					Raw("DROP INDEX IF EXISTS " + Translator.Quote(table + "$" + index));
				}
			}
			else if (verb == "ALTER" && what == "TABLE")
				AlterTable(c, k + 1, e, tr);
			// Everything else (ALTER DATABASE, DROP TRIGGER, CREATE SCHEMA/USER/ROLE/STATISTICS, ...) has no effect here.
		}

		void AlterTable(Code c, int k, int e, Translator tr)
		{
			string table = c.ObjectName(ref k);
			if (c.Up(k) == "WITH") k += 2;
			// Only ADD and DROP COLUMN change the table; ALTER COLUMN leaves the column's type and
			// nullability as created, unlike SQL Server.
			string action = c.Up(k);
			if (action == "ADD")
			{
				foreach (var d in c.Split(k + 1, e))
				{
					string u = c.T[d.S].U;
					int def = Enumerable.Range(d.S, d.E - d.S).FirstOrDefault(x => c.T[x].U == "DEFAULT", -1);
					if ((u == "CONSTRAINT" || u == "DEFAULT") && def >= 0 && c.Up(d.E - 2) == "FOR")
					{
						AddDefault(table, c.T[d.E - 1].S, tr.Expr(def + 1, d.E - 2));
						continue;
					}
					// Constraints added by ALTER TABLE ADD are skipped here and never enforced,
					// unlike SQL Server.
					if (u is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK" or "DEFAULT")
						continue;
					Translator.Identity id = null;
					Raw("ALTER TABLE " + Translator.Quote(table) + " ADD COLUMN " + tr.ColumnDef(d.S, d.E, true, true, ref id));
				}
				NormalizeTriggers(table);
			}
			else if (action == "DROP" && c.Up(k + 1) == "COLUMN")
			{
				foreach (var d in c.Split(k + 2, e))
					Raw("ALTER TABLE " + Translator.Quote(table) + " DROP COLUMN " + Translator.Quote(c.T[d.S].S));
			}
			// ALTER COLUMN, CHECK/NOCHECK CONSTRAINT, DROP CONSTRAINT: SQLite keeps any value in any column; nothing to do.
		}

		/// <summary>ALTER TABLE ... ADD DEFAULT x FOR col: SQLite has no such statement, so the stored CREATE TABLE text is edited.</summary>
		void AddDefault(string table, string column, string expr)
		{
			string sql = (string)Meta("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = $0 COLLATE NOCASE", table)
				?? throw new TsqlError(4902, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
			var code = new Code(sql);
			int lp = code.T.FindIndex(x => x.T == TT.LP);
			var def = code.Split(lp + 1, code.Close(lp)).FirstOrDefault(d => code.T[d.S].S.Equals(column, StringComparison.OrdinalIgnoreCase));
			if (def.E == 0)
				throw new TsqlError(1752, "Column '" + column + "' in table '" + table + "' is invalid for creating a default constraint.");
			string text = code.Source(def.S, def.E);
			int at = code.T.FindIndex(def.S, def.E - def.S, x => x.U == "DEFAULT");
			if (at >= 0)
				text = code.Source(def.S, at) + code.Source(code.Close(at + 1) + 1, def.E);
			sql = sql.Substring(0, code.T[def.S].Pos) + text.TrimEnd() + " DEFAULT (" + expr + ")" + sql.Substring(code.T[def.E - 1].End);
			long version = (long)Meta("PRAGMA schema_version");
			Meta("PRAGMA writable_schema = ON");
			Meta("UPDATE sqlite_master SET sql = $0 WHERE type = 'table' AND name = $1 COLLATE NOCASE", sql, table);
			Meta("PRAGMA schema_version = " + (version + 1));
			Meta("PRAGMA writable_schema = OFF");
		}

		/// <summary>Triggers that store datetime, bit and uniqueidentifier values in one form, as SQL Server converts them on the way in.</summary>
		void NormalizeTriggers(string table)
		{
			if (table.StartsWith("#"))
				return;
			var cols = new List<(string Name, string Fn)>();
			using (var cmd = db.CreateCommand())
			{
				cmd.CommandText = "SELECT name, type FROM pragma_table_info($0)";
				cmd.Parameters.AddWithValue("$0", table);
				using var r = cmd.ExecuteReader();
				while (r.Read())
				{
					Kind? kind = Values.ForType(r.GetString(1))?.Kind;
					if (kind == Kind.DateTime || kind == Kind.Bit || kind == Kind.Guid)
						cols.Add((Translator.Quote(r.GetString(0)), kind == Kind.DateTime ? "tsql_dt" : kind == Kind.Bit ? "tsql_bit" : "tsql_guid"));
				}
			}
			string q = Translator.Quote(table);
			foreach (string op in new[] { "INSERT", "UPDATE" })
			{
				string name = Translator.Quote("__ss_norm_" + op + "_" + table);
				Raw("DROP TRIGGER IF EXISTS " + name);
				if (cols.Count > 0)
					Raw("CREATE TRIGGER " + name + " AFTER " + op + " ON " + q + " FOR EACH ROW WHEN " + string.Join(" OR ", cols.Select(x => "NEW." + x.Name + " IS NOT " + x.Fn + "(NEW." + x.Name + ")"))
						+ " BEGIN UPDATE " + q + " SET " + string.Join(", ", cols.Select(x => x.Name + " = " + x.Fn + "(NEW." + x.Name + ")")) + " WHERE rowid = NEW.rowid; END");
			}
		}

		/// <summary>CREATE/ALTER PROCEDURE or FUNCTION: kept in __ss_routines. CREATE VIEW: a SQLite view.</summary>
		void CreateRoutine(Code c, int s, int e)
		{
			List<Tok> t = c.T;
			bool alter = t[s].U == "ALTER" || c.Up(s + 1) == "OR";
			int k = s + (c.Up(s + 1) == "OR" ? 3 : 1);
			string what = t[k++].U;
			string name = c.ObjectName(ref k);
			if (what == "TRIGGER")
			{
				// SQL Server runs triggers; here CREATE TRIGGER only sends an info message and
				// nothing fires.
				W.Info(0, "The SQL Server stand-in ignores triggers (" + name + ").");
				return;
			}
			int asAt = -1, depth = 0, returnsAt = -1;
			for (int i = k; i < e && asAt < 0; i++)
			{
				if (t[i].T == TT.LP) depth++;
				else if (t[i].T == TT.RP) depth--;
				else if (depth == 0 && t[i].U == "RETURNS" && returnsAt < 0) returnsAt = i;
				else if (depth == 0 && t[i].U == "AS" && c.Up(i - 1) != "EXECUTE" && c.Up(i - 1) != "EXEC") asAt = i;
			}
			if (asAt < 0)
				throw new TsqlError(156, "Incorrect syntax near the keyword 'AS' (missing in CREATE " + what + ").", 15);
			if (what == "VIEW")
			{
				if (alter) Raw("DROP VIEW IF EXISTS " + Translator.Quote(name));
				Raw("CREATE VIEW " + Translator.Quote(name) + " AS " + new Translator(c, this).Expr(asAt + 1, e));
				return;
			}
			string kind = what == "FUNCTION" ? "FN" : "P";
			int paramEnd = returnsAt >= 0 ? returnsAt : asAt;
			for (int i = k; i < paramEnd; i++)
				if (t[i].U == "WITH") { paramEnd = i; break; }
			string parameters = c.Source(k, paramEnd).Trim();
			if (parameters.StartsWith("(") && c.Close(k) == paramEnd - 1)
				parameters = parameters.Substring(1, parameters.Length - 2);
			string returns = null;
			if (returnsAt >= 0)
			{
				int r = returnsAt + 1;
				if (c.Up(r) == "TABLE" || t[r].T == TT.Var)
					throw new TsqlError(102, "The SQL Server stand-in supports scalar functions only (" + name + ").");
				returns = TypeText(c, ref r);
			}
			bool exists = Meta("SELECT 1 FROM __ss_routines WHERE name = $0", name) != null;
			if (exists && !alter)
				throw new TsqlError(2714, "There is already an object named '" + name + "' in the database.");
			if (!exists && t[s].U == "ALTER")
				throw new TsqlError(208, "Invalid object name '" + name + "'.");
			Meta("INSERT OR REPLACE INTO __ss_routines (name, kind, params, returns, body) VALUES ($0, $1, $2, $3, $4)", name, kind, parameters, returns, c.Source(asAt + 1, e));
			Server.RoutinesChanged(Database);
			EnsureDb();
		}

		sealed class Param
		{
			public string Name, Type;
			public bool Output;
			public Code Code;
			public int DefS, DefE;
		}

		Code Cached(string key, string text)
		{
			if (!codeCache.TryGetValue(key, out Code code))
				codeCache[key] = code = new Code(text);
			return code;
		}

		List<Param> Params(string text)
		{
			var c = Cached("params:" + text, text);
			var list = new List<Param>();
			foreach (var d in c.Split(0, c.T.Count))
			{
				int k = d.S;
				var p = new Param { Name = c.T[k++].S, Code = c };
				if (c.Up(k) == "AS") k++;
				p.Type = TypeText(c, ref k);
				for (; k < d.E; k++)
				{
					if (c.IsOp(k, "="))
					{
						p.DefS = k + 1;
						p.DefE = k + 2;
						if (c.T[k + 1].T == TT.Op) p.DefE++;
						k = p.DefE - 1;
					}
					else if (c.Up(k) == "OUTPUT" || c.Up(k) == "OUT")
						p.Output = true;
				}
				list.Add(p);
			}
			return list;
		}

		void ExecStatement(Code c, int k, int e)
		{
			List<Tok> t = c.T;
			if (k < e && t[k].T == TT.LP)
			{
				string sql = Convert.ToString(Eval(c, k + 1, c.Close(k)), CultureInfo.InvariantCulture);
				var saved = vars;
				vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
				try
				{
					var code = new Code(sql);
					ExecList(code, code.Stmts);
				}
				finally
				{
					vars = saved;
				}
				return;
			}
			string statusVar = null;
			if (t[k].T == TT.Var && c.IsOp(k + 1, "="))
			{
				statusVar = t[k].S;
				k += 2;
			}
			string proc = c.ObjectName(ref k);
			var args = new List<Arg>();
			foreach (var a in c.Split(k, e))
			{
				int i = a.S, end = a.E;
				var arg = new Arg();
				if (t[i].T == TT.Var && c.IsOp(i + 1, "="))
				{
					arg.Name = t[i].S;
					i += 2;
				}
				if (c.Up(end - 1) == "OUTPUT" || c.Up(end - 1) == "OUT")
				{
					arg.Output = true;
					end--;
				}
				if (end - i == 1 && t[i].U == "DEFAULT")
					arg.IsDefault = true;
				else if (end - i == 1 && t[i].T == TT.Var && !t[i].S.StartsWith("@@"))
				{
					if (!vars.TryGetValue(t[i].S, out Var v))
						throw new TsqlError(137, "Must declare the scalar variable \"" + t[i].S + "\".", 15);
					arg.Value = v.Value;
					arg.Type = v.Type;
					arg.OutVar = t[i].S;
				}
				else
					arg.Value = Eval(c, i, end);
				args.Add(arg);
			}
			int status = CallProc(proc, args);
			foreach (Arg a in args)
				if (a.Output && a.OutVar != null)
					Assign(a.OutVar, a.OutValue);
			if (statusVar != null)
				Assign(statusVar, (long)status);
			if (fnDepth == 0)
			{
				W.ReturnStatus(status);
				W.Done(0xFE, 0, 0xE0, 0);
			}
		}

		/// <summary>Runs sp_executesql or a stored procedure kept in the database; returns its status.</summary>
		int CallProc(string proc, List<Arg> args)
		{
			int dot = proc.LastIndexOf('.');
			string name = (dot >= 0 ? proc.Substring(dot + 1) : proc).Trim('[', ']');
			string lower = name.ToLowerInvariant();
			// This procedure does nothing and returns 0; any other system procedure fails with
			// 2812 here.
			if (lower == "sp_delete_database_backuphistory")
				return 0;
			var frame = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
			Code body;
			var outputs = new List<(Arg Arg, string Var)>();
			if (lower == "sp_executesql")
			{
				if (args.Count == 0 || !(args[0].Value is string stmt))
					throw new TsqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
				body = new Code(stmt);
				int first = 1;
				if (args.Count > 1 && (args[1].Name == null || args[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)) && args[1].Value is string decl)
				{
					foreach (Param p in Params(decl))
						frame[p.Name] = new Var { Type = p.Type };
					first = 2;
				}
				foreach (Arg a in args.Skip(first))
				{
					// SQL Server's sp_executesql accepts values by position after the parameter
					// list; here only named ones are taken.
					if (a.Name == null)
						throw new TsqlError(8178, "sp_executesql parameters must be named in the SQL Server stand-in.");
					string n = a.Name.StartsWith("@") ? a.Name : "@" + a.Name;
					if (!frame.TryGetValue(n, out Var v))
						frame[n] = v = new Var { Type = a.Type };
					v.Value = Values.Coerce(a.Value, v.Type);
					if (a.Output)
						outputs.Add((a, n));
				}
			}
			else
			{
				string kind = (string)Meta("SELECT kind FROM __ss_routines WHERE name = $0", name);
				if (kind != "P")
					throw new TsqlError(2812, "Could not find stored procedure '" + name + "'.");
				string paramText = (string)Meta("SELECT params FROM __ss_routines WHERE name = $0", name);
				body = Cached("proc:" + name, (string)Meta("SELECT body FROM __ss_routines WHERE name = $0", name));
				var ps = Params(paramText ?? "");
				int position = 0;
				foreach (Arg a in args)
				{
					Param p = a.Name == null ? (position < ps.Count ? ps[position++] : null)
						: ps.FirstOrDefault(x => x.Name.Equals(a.Name.StartsWith("@") ? a.Name : "@" + a.Name, StringComparison.OrdinalIgnoreCase));
					if (p == null)
						throw new TsqlError(8144, "Procedure or function " + name + " has too many arguments specified, or no parameter named " + a.Name + ".");
					if (!a.IsDefault)
						frame[p.Name] = new Var { Type = p.Type, Value = Values.Coerce(a.Value, p.Type) };
					// OUTPUT on a parameter not declared OUTPUT is taken as plain input here,
					// where SQL Server raises error 8162.
					if (a.Output && p.Output)
						outputs.Add((a, p.Name));
				}
				foreach (Param p in ps.Where(x => !frame.ContainsKey(x.Name)))
				{
					if (p.DefE == 0 && !p.Output)
						throw new TsqlError(201, "Procedure or function '" + name + "' expects parameter '" + p.Name + "', which was not supplied.");
					frame[p.Name] = new Var { Type = p.Type, Value = p.DefE == 0 ? null : Values.Coerce(Eval(p.Code, p.DefS, p.DefE), p.Type) };
				}
			}
			var savedVars = vars;
			bool savedNoCount = noCount;
			if (Depth >= 32)
				throw new TsqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
			vars = frame;
			Depth++;
			returnValue = null;
			try
			{
				ExecList(body, body.Stmts);
				foreach (var o in outputs)
				{
					o.Arg.OutValue = frame[o.Var].Value;
					o.Arg.OutType = frame[o.Var].Type;
				}
				return returnValue == null ? 0 : Convert.ToInt32(returnValue, CultureInfo.InvariantCulture);
			}
			finally
			{
				vars = savedVars;
				Depth--;
				noCount = savedNoCount;
			}
		}

		/// <summary>A scalar function kept in the database, called by SQLite from inside a statement.</summary>
		object CallFunction(string name, object[] args)
		{
			var ps = Params((string)Meta("SELECT params FROM __ss_routines WHERE name = $0", name) ?? "");
			string returns = (string)Meta("SELECT returns FROM __ss_routines WHERE name = $0", name);
			Code body = Cached("fn:" + name, (string)Meta("SELECT body FROM __ss_routines WHERE name = $0", name));
			if (args.Length != ps.Count)
				throw new TsqlError(313, "An insufficient number of arguments were supplied for the procedure or function " + name + ".");
			var frame = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < ps.Count; i++)
				frame[ps[i].Name] = new Var { Type = ps[i].Type, Value = Values.Coerce(args[i] is DBNull ? null : args[i], ps[i].Type) };
			var savedVars = vars;
			object savedReturn = returnValue;
			vars = frame;
			// PRINT and low-severity RAISERROR inside a function are skipped here, where SQL
			// Server refuses to create such a function (error 443).
			fnDepth++;
			Depth++;
			try
			{
				returnValue = null;
				ExecList(body, body.Stmts);
				return Values.Coerce(returnValue, returns);
			}
			finally
			{
				vars = savedVars;
				returnValue = savedReturn;
				fnDepth--;
				Depth--;
			}
		}
	}
}
