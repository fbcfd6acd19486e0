// Stand-in for Microsoft SQL Server: T-SQL lexer, statement parser and translation to SQLite
// (brackets, dbo., TOP, ISNULL, GETDATE, CONVERT/CAST, NOLOCK, system views, CREATE TABLE with
// IDENTITY, MERGE as an UPDATE and an INSERT, ...), plus the conversions between SQLite values
// and SQL Server column types.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
	public enum TT { Word, Id, Str, Num, Var, Op, LP, RP, Comma, Semi, Dot }

	public sealed class Tok
	{
		public TT T;
		public string S;
		public string U;
		public int Pos, End;

		public override string ToString() => S;
	}

	public sealed class Stmt
	{
		public string Kind;
		public int S, E, CondS, CondE;
		public Stmt Then, Else;
		public List<Stmt> Body, Catch;
	}

	/// <summary>One piece of T-SQL text: its tokens and statements.</summary>
	public sealed class Code
	{
		public readonly string Text;
		public readonly List<Tok> T;
		List<Stmt> stmts;

		public Code(string text)
		{
			Text = text;
			T = Lexer.Lex(text);
		}

		public List<Stmt> Stmts => stmts ??= Parser.ParseAll(T);
		public string Up(int i) => i < T.Count ? T[i].U : null;
		public bool IsOp(int i, string op) => i < T.Count && T[i].T == TT.Op && T[i].S == op;
		public string Source(int s, int e) => s >= e ? "" : Text.Substring(T[s].Pos, T[e - 1].End - T[s].Pos);

		public int Close(int lp)
		{
			int depth = 0;
			for (int i = lp; i < T.Count; i++)
			{
				if (T[i].T == TT.LP) depth++;
				else if (T[i].T == TT.RP && --depth == 0) return i;
			}
			throw new TsqlError(102, "Incorrect syntax near '('.");
		}

		/// <summary>Splits [s,e) at commas outside parentheses.</summary>
		public List<(int S, int E)> Split(int s, int e)
		{
			var list = new List<(int, int)>();
			int depth = 0, start = s;
			for (int i = s; i < e; i++)
			{
				if (T[i].T == TT.LP) depth++;
				else if (T[i].T == TT.RP) depth--;
				else if (T[i].T == TT.Comma && depth == 0)
				{
					list.Add((start, i));
					start = i + 1;
				}
			}
			if (start < e)
				list.Add((start, e));
			return list;
		}

		/// <summary>Reads [db.][schema.]name and returns the last part.</summary>
		public string ObjectName(ref int i)
		{
			if (i >= T.Count || (T[i].T != TT.Word && T[i].T != TT.Id))
				throw new TsqlError(102, "Incorrect syntax near '" + (i < T.Count ? T[i].S : "end of batch") + "'.");
			string name = T[i++].S;
			while (i + 1 < T.Count && T[i].T == TT.Dot)
			{
				if (T[i + 1].T == TT.Dot) { i++; continue; }
				if (T[i + 1].T != TT.Word && T[i + 1].T != TT.Id) break;
				name = T[i + 1].S;
				i += 2;
			}
			return name;
		}
	}

	public static class Lexer
	{
		public static List<Tok> Lex(string s)
		{
			var list = new List<Tok>();
			int i = 0;
			while (i < s.Length)
			{
				char c = s[i];
				int start = i;
				if (char.IsWhiteSpace(c)) { i++; continue; }
				if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
				{
					while (i < s.Length && s[i] != '\n') i++;
					continue;
				}
				if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
				{
					int depth = 0;
					do
					{
						if (s[i] == '/' && i + 1 < s.Length && s[i + 1] == '*') { depth++; i += 2; }
						else if (s[i] == '*' && i + 1 < s.Length && s[i + 1] == '/') { depth--; i += 2; }
						else i++;
					}
					while (depth > 0 && i < s.Length);
					continue;
				}
				TT type;
				string text;
				if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
				{
					i += c == '\'' ? 1 : 2;
					text = Quoted(s, ref i, '\'');
					type = TT.Str;
				}
				else if (c == '[')
				{
					i++;
					text = Quoted(s, ref i, ']');
					type = TT.Id;
				}
				else if (c == '"')
				{
					i++;
					text = Quoted(s, ref i, '"');
					type = TT.Id;
				}
				else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
				{
					if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
					{
						i += 2;
						while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
					}
					else
					{
						while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
						if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
						{
							i += 2;
							while (i < s.Length && char.IsDigit(s[i])) i++;
						}
					}
					text = s.Substring(start, i - start);
					type = TT.Num;
				}
				else if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
				{
					i++;
					while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
					text = s.Substring(start, i - start);
					type = c == '@' ? TT.Var : TT.Word;
				}
				else
				{
					i++;
					type = c == '(' ? TT.LP : c == ')' ? TT.RP : c == ',' ? TT.Comma : c == ';' ? TT.Semi : c == '.' ? TT.Dot : TT.Op;
					if (type == TT.Op && i < s.Length && "<>!=+-*/%&|^".IndexOf(c) >= 0 && (s[i] == '=' || (c == '<' && s[i] == '>') || (c == '!' && (s[i] == '<' || s[i] == '>'))))
						i++;
					text = s.Substring(start, i - start);
				}
				list.Add(new Tok { T = type, S = text, U = type == TT.Word ? text.ToUpperInvariant() : null, Pos = start, End = i });
			}
			return list;
		}

		static string Quoted(string s, ref int i, char close)
		{
			var sb = new StringBuilder();
			while (true)
			{
				if (i >= s.Length)
					throw new TsqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
				if (s[i] == close)
				{
					if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
					i++;
					return sb.ToString();
				}
				sb.Append(s[i++]);
			}
		}
	}

	public static class Parser
	{
		static readonly HashSet<string> Starters = new HashSet<string>
		{
			"SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "WHILE", "BEGIN", "END", "DECLARE", "SET", "EXEC", "EXECUTE",
			"USE", "CREATE", "DROP", "ALTER", "PRINT", "RETURN", "TRUNCATE", "COMMIT", "ROLLBACK", "RAISERROR", "THROW", "BREAK",
			"CONTINUE", "GO", "GRANT", "DENY", "REVOKE", "DBCC", "CHECKPOINT", "SAVE", "MERGE",
		};

		public static List<Stmt> ParseAll(List<Tok> t)
		{
			var list = new List<Stmt>();
			int i = 0;
			while (i < t.Count)
			{
				Stmt st = ParseOne(t, ref i);
				if (st != null)
					list.Add(st);
			}
			return list;
		}

		static string Up(List<Tok> t, int i) => i < t.Count ? t[i].U : null;
		public static bool IsStarter(string u) => Starters.Contains(u);

		static Stmt ParseOne(List<Tok> t, ref int i)
		{
			while (i < t.Count && t[i].T == TT.Semi) i++;
			if (i >= t.Count)
				return null;
			string u = t[i].U;
			if (u == "GO")
			{
				i++;
				// "GO n" is consumed as a plain batch separator and its count is ignored, whereas
				// sqlcmd and Management Studio run the batch n times.
				if (i < t.Count && t[i].T == TT.Num) i++;
				return null;
			}
			if (u == "BEGIN" && Up(t, i + 1) != "TRAN" && Up(t, i + 1) != "TRANSACTION" && Up(t, i + 1) != "DISTRIBUTED")
			{
				if (Up(t, i + 1) == "TRY")
				{
					i += 2;
					var body = ParseUntilEnd(t, ref i, "TRY");
					if (Up(t, i) != "BEGIN" || Up(t, i + 1) != "CATCH")
						throw new TsqlError(102, "Incorrect syntax: BEGIN CATCH expected after END TRY.");
					i += 2;
					return new Stmt { Kind = "TRY", Body = body, Catch = ParseUntilEnd(t, ref i, "CATCH") };
				}
				i++;
				return new Stmt { Kind = "BLOCK", Body = ParseUntilEnd(t, ref i, null) };
			}
			if (u == "IF" || u == "WHILE")
			{
				var st = new Stmt { Kind = u, CondS = i + 1 };
				st.CondE = i = ScanEnd(t, i + 1, null);
				st.Then = ParseOne(t, ref i) ?? throw new TsqlError(102, "Incorrect syntax near '" + u + "'.");
				int j = i;
				while (j < t.Count && t[j].T == TT.Semi) j++;
				if (u == "IF" && Up(t, j) == "ELSE")
				{
					i = j + 1;
					st.Else = ParseOne(t, ref i) ?? throw new TsqlError(102, "Incorrect syntax near 'ELSE'.");
				}
				return st;
			}
			if (u == "CREATE" || u == "ALTER")
			{
				int k = i + 1;
				if (Up(t, k) == "OR") k += 2;
				string what = Up(t, k);
				if (what == "PROC" || what == "PROCEDURE" || what == "FUNCTION" || what == "VIEW" || what == "TRIGGER")
				{
					var st = new Stmt { Kind = "ROUTINE", S = i, E = t.Count };
					i = t.Count;
					return st;
				}
			}
			int e = ScanEnd(t, i + 1, u);
			var stmt = new Stmt { Kind = t[i].T == TT.Word ? u : t[i].S, S = i, E = e };
			i = e;
			return stmt;
		}

		static List<Stmt> ParseUntilEnd(List<Tok> t, ref int i, string suffix)
		{
			var list = new List<Stmt>();
			while (true)
			{
				while (i < t.Count && t[i].T == TT.Semi) i++;
				if (i >= t.Count)
					throw new TsqlError(102, "Incorrect syntax: END expected.");
				if (t[i].U == "END")
				{
					i++;
					if (suffix != null && Up(t, i) == suffix) i++;
					return list;
				}
				Stmt st = ParseOne(t, ref i);
				if (st != null)
					list.Add(st);
			}
		}

		/// <summary>End of the statement whose head is 'head' (null: an IF/WHILE condition), from token i.</summary>
		static int ScanEnd(List<Tok> t, int i, string head)
		{
			int depth = 0, caseDepth = 0, selects = 0;
			bool seenSet = false, seenValues = false;
			for (int j = i; j < t.Count; j++)
			{
				Tok k = t[j];
				if (k.T == TT.LP) depth++;
				else if (k.T == TT.RP) depth--;
				if (depth > 0 || k.T == TT.LP || k.T == TT.RP) continue;
				if (k.T == TT.Semi) return j;
				if (k.T != TT.Word) continue;
				string u = k.U;
				if (u == "CASE") { caseDepth++; continue; }
				if (caseDepth > 0)
				{
					if (u == "END") caseDepth--;
					continue;
				}
				if (u == "VALUES") seenValues = true;
				if (!Starters.Contains(u)) continue;
				string prev = j > 0 ? t[j - 1].U : null;
				if (u == "SELECT" && (prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT")) continue;
				if (u == "SELECT" && head == "INSERT" && !seenValues && selects++ == 0) continue;
				if (head == "WITH" && (u == "SELECT" || u == "INSERT" || u == "UPDATE" || u == "DELETE") && selects++ == 0) continue;
				if (u == "SET" && head == "UPDATE" && !seenSet) { seenSet = true; continue; }
				if (head == "ALTER" && (u == "SET" || u == "DROP" || u == "ALTER")) continue;
				if ((u == "DELETE" || u == "UPDATE") && prev == "ON") continue;
				if (u == "ROLLBACK" && prev == "WITH") continue;
				if (head == "MERGE") continue; // its actions are UPDATE/INSERT/DELETE; it ends at ';'
				if ((head == "GRANT" || head == "DENY" || head == "REVOKE") && (u == "SELECT" || u == "INSERT" || u == "UPDATE" || u == "DELETE" || u == "EXECUTE" || u == "EXEC" || u == "ALTER" || u == "CREATE")) continue;
				return j;
			}
			return t.Count;
		}
	}

	/// <summary>Rewrites a range of T-SQL tokens (an expression or a DML statement) as SQLite text.</summary>
	public sealed class Translator
	{
		readonly Code c;
		readonly List<Tok> t;
		readonly Session ses;
		public readonly HashSet<string> Vars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// These table hints are removed from the output, so NOLOCK, UPDLOCK, INDEX and the rest
		/// change neither locking nor index choice here, unlike SQL Server.
		/// </summary>
		static readonly HashSet<string> Hints = new HashSet<string> { "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "READUNCOMMITTED", "READCOMMITTED", "REPEATABLEREAD", "SERIALIZABLE", "NOWAIT", "INDEX", "FORCESEEK" };
		static readonly HashSet<string> NotAlias = new HashSet<string> { "WHERE", "ORDER", "GROUP", "INNER", "LEFT", "RIGHT", "JOIN", "ON", "CROSS", "FULL", "OUTER", "UNION", "HAVING", "WITH", "AND", "OR", "EXCEPT", "INTERSECT", "SET", "SELECT", "AS" };
		static readonly Dictionary<string, string> Functions = new Dictionary<string, string>
		{
			["ISNULL"] = "ifnull", ["LEN"] = "tsql_len", ["DATALENGTH"] = "tsql_datalength", ["LEFT"] = "tsql_left", ["RIGHT"] = "tsql_right",
			["CHARINDEX"] = "tsql_charindex", ["SUBSTRING"] = "substr", ["GETDATE"] = "tsql_getdate", ["SYSDATETIME"] = "tsql_getdate",
			["GETUTCDATE"] = "tsql_getutcdate", ["SYSUTCDATETIME"] = "tsql_getutcdate", ["NEWID"] = "tsql_newid", ["OBJECT_ID"] = "tsql_object_id",
			["OBJECTPROPERTY"] = "tsql_objectproperty", ["IDENT_SEED"] = "tsql_ident_seed", ["IDENT_INCR"] = "tsql_ident_incr",
			["IDENT_CURRENT"] = "tsql_ident_current", ["DB_ID"] = "tsql_db_id", ["DB_NAME"] = "tsql_db_name", ["COUNT_BIG"] = "count",
			["ISNUMERIC"] = "tsql_isnumeric", ["DATEADD"] = "tsql_dateadd", ["DATEDIFF"] = "tsql_datediff", ["DATEPART"] = "tsql_datepart",
			["DATENAME"] = "tsql_datepart", ["YEAR"] = "tsql_year", ["MONTH"] = "tsql_month", ["DAY"] = "tsql_day", ["CEILING"] = "tsql_ceiling",
			["FLOOR"] = "tsql_floor", ["REPLICATE"] = "tsql_replicate", ["SPACE"] = "tsql_space", ["STR"] = "tsql_str",
			["COLUMNPROPERTY"] = "tsql_columnproperty",
		};

		public Translator(Code code, Session session)
		{
			c = code;
			t = code.T;
			ses = session;
		}

		public static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
		public static string Literal(string s) => s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";
		bool IsWordOrId(int i) => i < t.Count && (t[i].T == TT.Word || t[i].T == TT.Id);
		bool IsDbo(int i) => IsWordOrId(i) && t[i].S.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < t.Count && t[i + 1].T == TT.Dot;

		public string Expr(int s, int e)
		{
			var sb = new StringBuilder();
			var limits = new Dictionary<int, string>();
			int depth = 0;
			for (int i = s; i < e; i++)
			{
				Tok k = t[i];
				string u = k.U;
				switch (k.T)
				{
					case TT.LP:
						if (i + 2 < e && t[i + 1].U != null && Hints.Contains(t[i + 1].U) && t[i + 2].T is TT.RP or TT.Comma or TT.Op or TT.LP)
						{
							i = c.Close(i);
							continue;
						}
						depth++;
						sb.Append('(');
						continue;
					case TT.RP:
						if (limits.Remove(depth, out string lim))
							sb.Append(" LIMIT ").Append(lim);
						depth--;
						sb.Append(')');
						continue;
					case TT.Comma: sb.Append(','); continue;
					case TT.Semi: continue;
					case TT.Dot: sb.Append('.'); continue;
					case TT.Str: sb.Append(' ').Append(Literal(k.S)); continue;
					case TT.Num:
						sb.Append(' ').Append(k.S.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? "x'" + (k.S.Length % 2 == 1 ? "0" : "") + k.S.Substring(2) + "'" : k.S);
						continue;
					case TT.Var:
						sb.Append(' ').Append(Variable(k.S));
						continue;
					case TT.Op:
						bool text = (i > s && IsText(i - 1)) || (i + 1 < e && IsText(i + 1));
						// + becomes || only when a neighbouring token is a string literal or an
						// nvarchar variable; SQL Server chooses concatenation from the expression
						// type, so adding two text columns here reaches SQLite as numeric
						// addition.
						sb.Append(' ').Append(k.S == "+" && text ? "||" : k.S == "!<" ? ">=" : k.S == "!>" ? "<=" : k.S);
						continue;
					case TT.Id:
						if (IsDbo(i)) { i++; continue; }
						// Database and schema qualifiers are dropped, so db.dbo.name names the
						// table in the current database, unlike SQL Server, which resolves it in
						// the named database.
						if (i + 2 < e && t[i + 1].T == TT.Dot && (t[i + 2].T == TT.Dot || IsDbo(i + 2))) { i += t[i + 2].T == TT.Dot ? 2 : 1; continue; }
						if (IsSystemView(i, out int viewEnd, out string view)) { sb.Append(view); i = viewEnd; continue; }
						sb.Append(' ').Append(Quote(k.S));
						continue;
				}
				// Words.
				if (IsDbo(i)) { i++; continue; }
				if (i + 2 < e && t[i + 1].T == TT.Dot && (t[i + 2].T == TT.Dot || IsDbo(i + 2))) { i += t[i + 2].T == TT.Dot ? 2 : 1; continue; }
				if (IsSystemView(i, out int end, out string sys)) { sb.Append(sys); i = end; continue; }
				bool call = i + 1 < e && t[i + 1].T == TT.LP;
				if (u == "SELECT")
				{
					sb.Append(" SELECT");
					if (c.Up(i + 1) == "DISTINCT" || c.Up(i + 1) == "ALL") sb.Append(' ').Append(t[++i].S);
					if (c.Up(i + 1) == "TOP")
					{
						i += 2;
						if (t[i].T == TT.LP)
						{
							int rp = c.Close(i);
							limits[depth] = Expr(i + 1, rp);
							i = rp;
						}
						else
							limits[depth] = Expr(i, i + 1);
						// PERCENT and WITH TIES are skipped and the TOP value is used as a plain
						// row count, whereas SQL Server returns that percentage of the rows and
						// adds rows tied on the ORDER BY.
						if (c.Up(i + 1) == "PERCENT") i++;
						if (c.Up(i + 1) == "WITH" && c.Up(i + 2) == "TIES") i += 2;
					}
				}
				else if (u == "DELETE")
					sb.Append(c.Up(i + 1) == "FROM" ? " DELETE" : " DELETE FROM");
				else if (u == "INSERT")
					sb.Append(c.Up(i + 1) == "INTO" ? " INSERT" : " INSERT INTO");
				else if (u == "OFFSET" && depth >= 0 && i + 2 < e && (c.Up(i + 2) == "ROWS" || c.Up(i + 2) == "ROW"))
				{
					string offset = Expr(i + 1, i + 2), fetch = "-1";
					i += 2;
					if (c.Up(i + 1) == "FETCH")
					{
						fetch = Expr(i + 3, i + 4);
						i += 5;
					}
					sb.Append(" LIMIT ").Append(fetch).Append(" OFFSET ").Append(offset);
				}
				else if (u == "WITH" && i + 2 < e && t[i + 1].T == TT.LP && t[i + 2].U != null && Hints.Contains(t[i + 2].U))
					i = c.Close(i + 1);
				else if (u == "COLLATE" && i + 1 < e)
					sb.Append(" COLLATE ").Append(t[++i].S.IndexOf("_CS_", StringComparison.OrdinalIgnoreCase) >= 0 ? "BINARY" : "NOCASE");
				else if (u == "CURRENT_TIMESTAMP")
					sb.Append(" tsql_getdate()");
				else if (!call && (u == "SYSTEM_USER" || u == "CURRENT_USER" || u == "SESSION_USER"))
					sb.Append(' ').Append(Literal(u == "SYSTEM_USER" ? ses.User : "dbo"));
				else if (call && (u == "CAST" || u == "CONVERT" || u == "TRY_CAST" || u == "TRY_CONVERT"))
					i = Cast(sb, i, u.EndsWith("CAST"));
				else if (call && (u == "SCOPE_IDENTITY" || u == "SUSER_SNAME" || u == "SUSER_NAME" || u == "USER_NAME" || u == "ERROR_MESSAGE" || u == "ERROR_NUMBER" || u == "ERROR_SEVERITY" || u == "ERROR_STATE" || u == "@@IDENTITY"))
				{
					int rp = c.Close(i + 1);
					sb.Append(' ').Append(u == "SCOPE_IDENTITY" ? (ses.LastIdentity?.ToString() ?? "NULL")
						: u == "ERROR_MESSAGE" ? Literal(ses.LastError?.Message) : u == "ERROR_NUMBER" ? (ses.LastError?.Number.ToString() ?? "NULL")
						: u == "ERROR_SEVERITY" ? (ses.LastError?.Class.ToString() ?? "NULL") : u == "ERROR_STATE" ? (ses.LastError != null ? "1" : "NULL")
						: Literal(u == "SUSER_SNAME" || u == "SUSER_NAME" ? ses.User : "dbo"));
					i = rp;
				}
				else if (call && Functions.TryGetValue(u, out string fn))
				{
					sb.Append(' ').Append(fn);
					if ((u == "DATEADD" || u == "DATEDIFF" || u == "DATEPART" || u == "DATENAME") && i + 2 < e)
					{
						sb.Append('(').Append(Literal(t[i + 2].S.ToLowerInvariant()));
						depth++;
						i += 2;
					}
				}
				else if (u.StartsWith("#") || u is "NOTHING" or "NOTNULL" or "RAISE" or "RETURNING" or "LIMIT" or "AUTOINCREMENT" or "ISNULL")
					sb.Append(' ').Append(Quote(k.S));
				else
					sb.Append(' ').Append(k.S);
			}
			if (limits.Remove(0, out string last))
				sb.Append(" LIMIT ").Append(last);
			return sb.ToString();
		}

		bool IsText(int i)
		{
			if (t[i].T == TT.Str)
				return true;
			if (t[i].T == TT.Var && !t[i].S.StartsWith("@@"))
			{
				ColType ct = Values.ForType(ses.VarType(t[i].S));
				return ct != null && ct.Kind == Kind.NVarChar;
			}
			return false;
		}

		string Variable(string name)
		{
			if (!name.StartsWith("@@"))
			{
				string lower = name.ToLowerInvariant();
				Vars.Add(lower);
				return lower;
			}
			switch (name.ToUpperInvariant())
			{
				case "@@IDENTITY": return ses.LastIdentity?.ToString() ?? "NULL";
				case "@@ROWCOUNT": return ses.RowCount.ToString();
				case "@@TRANCOUNT": return ses.TranCount.ToString();
				// @@ERROR is always 0 in this stub, while SQL Server gives the number of the error
				// raised by the previous statement.
				case "@@ERROR": return "0";
				case "@@SPID": return ses.Spid.ToString();
				case "@@NESTLEVEL": return ses.Depth.ToString();
				// @@FETCH_STATUS is fixed at -1, unlike SQL Server, where it reports the outcome
				// of the last cursor FETCH (0 on success).
				case "@@FETCH_STATUS": return "-1";
				case "@@SERVERNAME": return "'localhost'";
				case "@@SERVICENAME": return "'MSSQLSERVER'";
				case "@@LANGUAGE": return "'us_english'";
				case "@@VERSION": return "'Microsoft SQL Server 2019 (RTM) - 15.0.2000.5 (stand-in over SQLite)'";
				case "@@MAX_PRECISION": return "38";
				// @@DATEFIRST is fixed at 7, while SQL Server changes it through SET DATEFIRST and
				// the session language.
				case "@@DATEFIRST": return "7";
				default: throw new TsqlError(137, "Must declare the scalar variable \"" + name + "\".");
			}
		}

		int Cast(StringBuilder sb, int i, bool isCast)
		{
			int rp = c.Close(i + 1);
			string expr, type;
			if (isCast)
			{
				int asAt = rp, depth = 0;
				for (int k = i + 2; k < rp; k++)
				{
					if (t[k].T == TT.LP) depth++;
					else if (t[k].T == TT.RP) depth--;
					else if (depth == 0 && t[k].U == "AS") asAt = k;
				}
				expr = Expr(i + 2, asAt);
				type = c.Source(asAt + 1, rp);
			}
			else
			{
				var args = c.Split(i + 2, rp);
				type = c.Source(args[0].S, args[0].E);
				// CONVERT's optional third style argument is never read, so the date and number
				// formats that style selects in SQL Server have no effect here.
				expr = Expr(args[1].S, args[1].E);
			}
			ColType ct = Values.ForType(type);
			// Types outside these kinds, such as datetime and uniqueidentifier, get only
			// parentheses and no conversion. SQLite's CAST never fails, so a value that makes CAST
			// raise an error, or TRY_CAST return NULL, in SQL Server comes back converted here;
			// for example, 'abc' as INTEGER gives 0.
			string target = ct == null ? null : ct.Kind == Kind.Int || ct.Kind == Kind.Bit ? "INTEGER" : ct.Kind == Kind.Float || ct.Kind == Kind.Decimal ? "REAL"
				: ct.Kind == Kind.NVarChar ? "TEXT" : ct.Kind == Kind.VarBinary ? "BLOB" : null;
			sb.Append(target == null ? " (" + expr + ")" : " CAST(" + expr + " AS " + target + ")");
			return rp;
		}

		/// <summary>sys.databases, sysobjects, INFORMATION_SCHEMA.TABLES and the like as subqueries.</summary>
		bool IsSystemView(int i, out int end, out string sql)
		{
			end = i;
			sql = null;
			string name = t[i].S.ToLowerInvariant();
			if ((name == "sys" || name == "information_schema") && i + 2 < t.Count && t[i + 1].T == TT.Dot && IsWordOrId(i + 2))
			{
				name = name + "." + t[i + 2].S.ToLowerInvariant();
				end = i + 2;
			}
			// create_date is the same fixed value for every object, not the object's creation time
			// as in SQL Server.
			string objects = "SELECT name COLLATE NOCASE AS name, rowid AS object_id, rowid AS id, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type, "
				+ "CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS xtype, CASE type WHEN 'table' THEN 'USER_TABLE' ELSE 'VIEW' END AS type_desc, "
				+ "1 AS schema_id, 1 AS uid, 0 AS parent_object_id, 0 AS is_ms_shipped, '2000-01-01 00:00:00.000' AS create_date FROM sqlite_master "
				+ "WHERE type IN ('table','view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE '!_!_ss!_%' ESCAPE '!' UNION ALL "
				+ "SELECT name, 1000000 + rowid, 1000000 + rowid, kind, kind, CASE kind WHEN 'P' THEN 'SQL_STORED_PROCEDURE' ELSE 'SQL_SCALAR_FUNCTION' END, "
				+ "1, 1, 0, 0, '2000-01-01 00:00:00.000' FROM __ss_routines";
			switch (name)
			{
				case "sysdatabases":
				case "sys.databases":
				case "sys.sysdatabases":
					sql = string.Join(" UNION ALL ", ses.Server.ListDatabases().Select(d => "SELECT " + Literal(d.Name) + " COLLATE NOCASE AS name, " + d.Id
						+ " AS database_id, " + d.Id + " AS dbid, " + Literal(Values.Format(d.Created)) + " AS create_date, " + Literal(Values.Format(d.Created))
						+ " AS crdate, 'SQL_Latin1_General_CP1_CI_AS' AS collation_name, 'ONLINE' AS state_desc, 0 AS state, 1 AS sid"));
					break;
				case "sysobjects":
				case "sys.objects":
				case "sys.sysobjects":
				case "sys.all_objects":
					sql = objects;
					break;
				case "sys.tables":
				case "sys.views":
				case "sys.procedures":
					sql = "SELECT * FROM (" + objects + ") WHERE type = '" + (name == "sys.tables" ? "U" : name == "sys.views" ? "V" : "P") + "'";
					break;
				case "syscolumns":
				case "sys.columns":
					sql = "SELECT m.rowid AS object_id, m.rowid AS id, p.name COLLATE NOCASE AS name, p.cid + 1 AS column_id, p.cid + 1 AS colid, "
						+ "CASE WHEN p.\"notnull\" THEN 0 ELSE 1 END AS is_nullable FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table','view')";
					break;
				case "information_schema.tables":
					sql = "SELECT " + Literal(ses.Database) + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, "
						+ "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table','view') "
						+ "AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE '!_!_ss!_%' ESCAPE '!'";
					break;
				case "information_schema.columns":
					sql = "SELECT " + Literal(ses.Database) + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, "
						+ "p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, "
						+ "CASE WHEN p.\"notnull\" OR p.pk THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, tsql_typename(p.type) AS DATA_TYPE, "
						+ "tsql_typelen(p.type) AS CHARACTER_MAXIMUM_LENGTH FROM sqlite_master m JOIN pragma_table_info(m.name) p "
						+ "WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!' AND m.name NOT LIKE '!_!_ss!_%' ESCAPE '!'";
					break;
				// Keys: the primary key from table_info's pk flags (PK_table), UNIQUE constraints from the automatic indexes
				// (UQ_table_n), foreign keys from foreign_key_list (FK_table_id). A foreign key's UNIQUE_CONSTRAINT_NAME is
				// the referenced table's primary key or UNIQUE constraint over the referenced columns in that order.
				case "information_schema.table_constraints":
					sql = "SELECT " + Literal(ses.Database) + " AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, x.n COLLATE NOCASE AS CONSTRAINT_NAME, "
						+ Literal(ses.Database) + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, x.t COLLATE NOCASE AS TABLE_NAME, x.ty AS CONSTRAINT_TYPE, "
						+ "'NO' AS IS_DEFERRABLE, 'NO' AS INITIALLY_DEFERRED FROM ("
						+ "SELECT 'PK_' || m.name AS n, m.name AS t, 'PRIMARY KEY' AS ty FROM sqlite_master m WHERE " + UserTables
						+ " AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) WHERE pk > 0) UNION ALL "
						+ "SELECT 'UQ_' || substr(i.name, 18), m.name, 'UNIQUE' FROM sqlite_master m JOIN pragma_index_list(m.name) i WHERE " + UserTables
						+ " AND i.origin = 'u' UNION ALL "
						+ "SELECT DISTINCT 'FK_' || m.name || '_' || f.id, m.name, 'FOREIGN KEY' FROM sqlite_master m JOIN pragma_foreign_key_list(m.name) f WHERE " + UserTables + ") x";
					break;
				case "information_schema.key_column_usage":
					sql = "SELECT " + Literal(ses.Database) + " AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, x.n COLLATE NOCASE AS CONSTRAINT_NAME, "
						+ Literal(ses.Database) + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, x.t COLLATE NOCASE AS TABLE_NAME, x.c COLLATE NOCASE AS COLUMN_NAME, "
						+ "x.o AS ORDINAL_POSITION FROM ("
						+ "SELECT 'PK_' || m.name AS n, m.name AS t, p.name AS c, p.pk AS o FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE " + UserTables
						+ " AND p.pk > 0 UNION ALL "
						+ "SELECT 'UQ_' || substr(i.name, 18), m.name, k.name, k.seqno + 1 FROM sqlite_master m JOIN pragma_index_list(m.name) i "
						+ "JOIN pragma_index_info(i.name) k WHERE " + UserTables + " AND i.origin = 'u' UNION ALL "
						+ "SELECT 'FK_' || m.name || '_' || f.id, m.name, f.\"from\", f.seq + 1 FROM sqlite_master m JOIN pragma_foreign_key_list(m.name) f WHERE " + UserTables + ") x";
					break;
				case "information_schema.referential_constraints":
					string fkCols = "(SELECT count(*) FROM pragma_foreign_key_list(m.name) g WHERE g.id = f.id)";
					sql = "SELECT " + Literal(ses.Database) + " AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, 'FK_' || m.name || '_' || f.id COLLATE NOCASE AS CONSTRAINT_NAME, "
						+ Literal(ses.Database) + " AS UNIQUE_CONSTRAINT_CATALOG, 'dbo' AS UNIQUE_CONSTRAINT_SCHEMA, "
						+ "CASE WHEN (SELECT count(*) FROM pragma_table_info(f.\"table\") WHERE pk > 0) = " + fkCols
						+ " AND NOT EXISTS (SELECT 1 FROM pragma_foreign_key_list(m.name) g WHERE g.id = f.id AND g.\"to\" IS NOT NULL"
						+ " AND NOT EXISTS (SELECT 1 FROM pragma_table_info(f.\"table\") p WHERE p.name = g.\"to\" COLLATE NOCASE AND p.pk = g.seq + 1))"
						+ " THEN 'PK_' || f.\"table\" ELSE (SELECT 'UQ_' || substr(i.name, 18) FROM pragma_index_list(f.\"table\") i WHERE i.origin = 'u'"
						+ " AND (SELECT count(*) FROM pragma_index_info(i.name)) = " + fkCols
						+ " AND NOT EXISTS (SELECT 1 FROM pragma_foreign_key_list(m.name) g WHERE g.id = f.id"
						+ " AND NOT EXISTS (SELECT 1 FROM pragma_index_info(i.name) k WHERE k.name = g.\"to\" COLLATE NOCASE AND k.seqno = g.seq))) END"
						+ " COLLATE NOCASE AS UNIQUE_CONSTRAINT_NAME, 'SIMPLE' AS MATCH_OPTION, f.on_update AS UPDATE_RULE, f.on_delete AS DELETE_RULE "
						+ "FROM sqlite_master m JOIN pragma_foreign_key_list(m.name) f WHERE " + UserTables + " AND f.seq = 0";
					break;
				case "information_schema.routines":
					sql = "SELECT " + Literal(ses.Database) + " AS ROUTINE_CATALOG, 'dbo' AS ROUTINE_SCHEMA, name AS ROUTINE_NAME, name AS SPECIFIC_NAME, "
						+ "CASE kind WHEN 'P' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS ROUTINE_TYPE FROM __ss_routines";
					break;
				default:
					end = i;
					return false;
			}
			Tok next = end + 1 < t.Count ? t[end + 1] : null;
			bool aliased = next != null && (next.T == TT.Id || (next.T == TT.Word && (next.U == "AS" || (!NotAlias.Contains(next.U) && !Parser.IsStarter(next.U)))));
			string alias = aliased ? "" : " AS " + Quote(name.Substring(name.IndexOf('.') + 1));
			sql = " (" + sql + ")" + alias;
			return true;
		}

		const string UserTables = "m.type = 'table' AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!' AND m.name NOT LIKE '!_!_ss!_%' ESCAPE '!'";

		/// <summary>Types of the outer SELECT's items whose type SQLite does not keep (SCOPE_IDENTITY, CAST, variables, ...).</summary>
		public Dictionary<int, ColType> SelectHints(int s, int e, HashSet<int> unnamed)
		{
			var hints = new Dictionary<int, ColType>();
			int j = s + 1;
			if (c.Up(j) == "DISTINCT" || c.Up(j) == "ALL") j++;
			if (c.Up(j) == "TOP")
			{
				j = t[j + 1].T == TT.LP ? c.Close(j + 1) + 1 : j + 2;
				if (c.Up(j) == "PERCENT") j++;
			}
			int stop = j, depth = 0;
			for (; stop < e; stop++)
			{
				if (t[stop].T == TT.LP) depth++;
				else if (t[stop].T == TT.RP) depth--;
				else if (depth == 0 && t[stop].U is "FROM" or "INTO" or "WHERE" or "GROUP" or "ORDER" or "UNION" or "HAVING" or "EXCEPT" or "INTERSECT")
					break;
			}
			var items = c.Split(j, stop);
			for (int n = 0; n < items.Count; n++)
			{
				int a = items[n].S, b = items[n].E;
				if (t[a].S == "*" || (a + 2 < b && t[a + 1].T == TT.Dot && t[a + 2].S == "*"))
					break;
				bool named = b - a == 1 ? (t[a].T == TT.Id || (t[a].T == TT.Word && t[a].U != "NULL")) : (b - a == 3 && t[a + 1].T == TT.Dot)
					|| (c.IsOp(a + 1, "=") && t[a].T != TT.Var) || ((t[b - 1].T == TT.Id || t[b - 1].T == TT.Str || t[b - 1].T == TT.Word) && t[b - 1].U != "END"
					&& (t[b - 2].U == "AS" || t[b - 2].T == TT.RP || t[b - 2].T == TT.Word || t[b - 2].T == TT.Id || t[b - 2].T == TT.Num || t[b - 2].T == TT.Str));
				if (!named)
					unnamed.Add(n);
				if (a + 1 < b && c.IsOp(a + 1, "=") && t[a].T != TT.Var)
					a += 2;
				if (a >= b)
					continue;
				int last = t[a].T == TT.Word && a + 1 < b && t[a + 1].T == TT.LP ? c.Close(a + 1) : a;
				int rest = b - last - 1;
				if (rest > 2 || (rest == 2 && c.Up(last + 1) != "AS") || (rest == 1 && t[last + 1].T != TT.Word && t[last + 1].T != TT.Id && t[last + 1].T != TT.Str))
					continue;
				string u = t[a].T == TT.Var ? t[a].S.ToUpperInvariant() : t[a].U;
				ColType h = null;
				if (u == "@@IDENTITY" || u == "SCOPE_IDENTITY" || u == "IDENT_SEED" || u == "IDENT_CURRENT" || u == "IDENT_INCR")
					h = new ColType { Kind = Kind.Decimal, Scale = 0 };
				else if (u == "@@ROWCOUNT" || u == "@@TRANCOUNT" || u == "@@SPID")
					h = Values.ForType("int");
				else if (t[a].T == TT.Var && !u.StartsWith("@@"))
					h = Values.ForType(ses.VarType(t[a].S));
				else if (u == "CAST" || u == "TRY_CAST")
				{
					int asAt = last - 1;
					while (asAt > a && t[asAt].U != "AS") asAt--;
					h = Values.ForType(c.Source(asAt + 1, last));
				}
				else if (u == "CONVERT" || u == "TRY_CONVERT")
					h = Values.ForType(c.Source(a + 2, c.Split(a + 2, last)[0].E));
				else if (u is "GETDATE" or "GETUTCDATE" or "SYSDATETIME" or "SYSUTCDATETIME" or "DATEADD")
					h = Values.ForType("datetime");
				else if (u == "NEWID")
					h = Values.ForType("uniqueidentifier");
				else if (u is "COUNT" or "LEN" or "CHARINDEX" or "DATALENGTH" or "DATEDIFF" or "DATEPART" or "YEAR" or "MONTH" or "DAY" or "OBJECT_ID" or "DB_ID" or "COLUMNPROPERTY")
					h = Values.ForType("int");
				else if (u == "COUNT_BIG")
					h = Values.ForType("bigint");
				if (h != null)
					hints[n] = h;
			}
			return hints;
		}

		// ---- DDL ----

		static readonly HashSet<string> ColumnWords = new HashSet<string> { "NOT", "NULL", "DEFAULT", "CONSTRAINT", "PRIMARY", "UNIQUE", "CHECK", "IDENTITY", "COLLATE", "REFERENCES", "ROWGUIDCOL", "SPARSE", "FILESTREAM", "FOREIGN", "WITH", "ON" };

		public sealed class Identity
		{
			public string Table, Column, Type;
			public long Seed = 1, Incr = 1;
		}

		/// <summary>CREATE TABLE name (...) as SQLite; the IDENTITY column becomes INTEGER PRIMARY KEY AUTOINCREMENT.</summary>
		public string CreateTable(int s, int e, out Identity identity, out string table)
		{
			int i = s + 2;
			table = c.ObjectName(ref i);
			identity = null;
			if (i >= e || t[i].T != TT.LP)
				throw new TsqlError(102, "Incorrect syntax near '" + table + "'.");
			int rp = c.Close(i);
			var defs = c.Split(i + 1, rp);
			string idCol = null;
			foreach (var d in defs)
				for (int k = d.S; k < d.E; k++)
					if (t[k].U == "IDENTITY")
						idCol = t[d.S].S;
			var parts = new List<string>();
			foreach (var d in defs)
			{
				string u = t[d.S].U;
				if (u is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK" or "INDEX")
				{
					string constraint = TableConstraint(d.S, d.E, idCol);
					if (constraint != null)
						parts.Add(constraint);
					continue;
				}
				parts.Add(ColumnDef(d.S, d.E, idCol != null, false, ref identity));
			}
			if (identity != null)
				identity.Table = table;
			return "CREATE " + (table.StartsWith("#") ? "TEMP " : "") + "TABLE " + Quote(table) + " (" + string.Join(", ", parts) + ")";
		}

		string TableConstraint(int s, int e, string idCol)
		{
			int k = s;
			if (t[k].U == "CONSTRAINT") k += 2;
			string u = t[k].U;
			// Table-level CHECK and INDEX entries return null and are left out, so SQLite never
			// enforces these CHECK constraints, while SQL Server does.
			if (u != "PRIMARY" && u != "UNIQUE" && u != "FOREIGN")
				return null;
			while (k < e && t[k].T != TT.LP) k++;
			if (k >= e)
				return null;
			var cols = c.Split(k + 1, c.Close(k)).Select(x => t[x.S].S).ToList();
			if (u == "FOREIGN")
			{
				k = c.Close(k) + 1;
				return c.Up(k) == "REFERENCES" ? "FOREIGN KEY (" + string.Join(", ", cols.Select(Quote)) + ")" + References(ref k, e) : null;
			}
			if (u == "PRIMARY" && idCol != null)
			{
				if (cols.Count == 1 && cols[0].Equals(idCol, StringComparison.OrdinalIgnoreCase))
					return null;
				u = "UNIQUE";
			}
			return (u == "PRIMARY" ? "PRIMARY KEY" : "UNIQUE") + " (" + string.Join(", ", cols.Select(Quote)) + ")";
		}

		/// <summary>REFERENCES table [(cols)] [ON DELETE|UPDATE action]... from token k (at REFERENCES) as SQLite text; SQLite
		/// keeps it for foreign_key_list and enforces it (foreign_keys is set on for each connection), as SQL Server does.</summary>
		string References(ref int k, int e)
		{
			k++;
			var sb = new StringBuilder(" REFERENCES ").Append(Quote(c.ObjectName(ref k)));
			if (k < e && t[k].T == TT.LP)
			{
				int rp = c.Close(k);
				sb.Append(" (").Append(string.Join(", ", c.Split(k + 1, rp).Select(x => Quote(t[x.S].S)))).Append(')');
				k = rp + 1;
			}
			while (c.Up(k) == "ON" && (c.Up(k + 1) == "DELETE" || c.Up(k + 1) == "UPDATE"))
			{
				int n = c.Up(k + 2) == "NO" || c.Up(k + 2) == "SET" ? 2 : 1;
				sb.Append(' ').Append(c.Source(k, k + 2 + n).ToUpperInvariant());
				k += 2 + n;
			}
			return sb.ToString();
		}

		public string ColumnDef(int s, int e, bool tableHasIdentity, bool forAlter, ref Identity identity)
		{
			string name = t[s].S;
			int k = s + 1;
			if (c.Up(k) == "AS")
				return Quote(name) + " AS (" + Expr(k + 1, e) + ")";
			string type = "sql_variant";
			if (k < e && (t[k].T == TT.Word || t[k].T == TT.Id) && !ColumnWords.Contains(t[k].U ?? ""))
			{
				if (IsDbo(k)) k += 2;
				type = t[k++].S.ToLowerInvariant();
				if (k < e && t[k].T == TT.LP)
				{
					int rp = c.Close(k);
					type += "(" + string.Join(",", c.Split(k + 1, rp).Select(a => t[a.S].U == "MAX" ? "-1" : c.Source(a.S, a.E))) + ")";
					k = rp + 1;
				}
			}
			var sb = new StringBuilder(Quote(name));
			bool isIdentity = false, notNull = false, hasDefault = false, caseSensitive = false;
			var extra = new StringBuilder();
			while (k < e)
			{
				string u = t[k].U;
				if (u == "IDENTITY")
				{
					isIdentity = true;
					identity = new Identity { Column = name, Type = Values.BaseType(type) };
					k++;
					if (k < e && t[k].T == TT.LP)
					{
						int rp = c.Close(k);
						var args = c.Split(k + 1, rp);
						identity.Seed = long.Parse(c.Source(args[0].S, args[0].E).Replace(" ", ""), CultureInfo.InvariantCulture);
						if (args.Count > 1)
							identity.Incr = long.Parse(c.Source(args[1].S, args[1].E).Replace(" ", ""), CultureInfo.InvariantCulture);
						k = rp + 1;
					}
				}
				else if (u == "NOT" && c.Up(k + 1) == "NULL") { notNull = true; k += 2; }
				else if (u == "NOT" && c.Up(k + 1) == "FOR") k += 3;
				else if (u == "NULL") k++;
				else if (u == "CONSTRAINT") k += 2;
				else if (u == "DEFAULT")
				{
					int end = k + 2;
					if (t[k + 1].T == TT.LP) end = c.Close(k + 1) + 1;
					else if (t[k + 1].T == TT.Op) end = k + 3;
					extra.Append(" DEFAULT (").Append(Expr(k + 1, end)).Append(')');
					hasDefault = true;
					k = end;
				}
				else if (u == "PRIMARY")
				{
					// When the table has an IDENTITY column, that column holds SQLite's primary
					// key, so a PRIMARY KEY declared on another column becomes only UNIQUE here;
					// SQL Server would make it the primary key.
					k += 2;
					if (!forAlter)
						extra.Append(tableHasIdentity ? " UNIQUE" : " PRIMARY KEY");
				}
				else if (u == "UNIQUE")
				{
					k++;
					if (!forAlter)
						extra.Append(" UNIQUE");
				}
				else if (u == "COLLATE")
				{
					caseSensitive = t[k + 1].S.IndexOf("_CS_", StringComparison.OrdinalIgnoreCase) >= 0;
					k += 2;
				}
				else if (u == "REFERENCES")
				{
					string references = References(ref k, e);
					if (!forAlter)
						extra.Append(references);
				}
				else if ((u == "CHECK" || u == "WITH") && k + 1 < e && t[k + 1].T == TT.LP) k = c.Close(k + 1) + 1;
				else if (u == "ON") k += 2;
				else if (t[k].T == TT.LP) k = c.Close(k) + 1;
				else k++;
			}
			if (isIdentity)
				return sb.Append(" INTEGER PRIMARY KEY AUTOINCREMENT").ToString();
			sb.Append(' ').Append(type);
			ColType ct = Values.ForType(type);
			if (ct != null && (ct.Kind == Kind.NVarChar || ct.Kind == Kind.Guid))
				sb.Append(caseSensitive ? " COLLATE BINARY" : " COLLATE NOCASE");
			if (notNull && (!forAlter || hasDefault))
				sb.Append(" NOT NULL");
			return sb.Append(extra).ToString();
		}

		/// <summary>CREATE [UNIQUE] [NON]CLUSTERED INDEX name ON table (cols): index names are kept per table.</summary>
		public string CreateIndex(int s, int e)
		{
			bool unique = false;
			int k = s + 1;
			while (t[k].U != "INDEX")
			{
				if (t[k].U == "UNIQUE") unique = true;
				k++;
			}
			string index = t[k + 1].S;
			k += 3;
			string table = c.ObjectName(ref k);
			int rp = c.Close(k);
			var cols = c.Split(k + 1, rp).Select(x => Quote(t[x.S].S) + (c.Up(x.E - 1) == "DESC" ? " DESC" : ""));
			return "CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + Quote(table + "$" + index) + " ON " + Quote(table) + " (" + string.Join(", ", cols) + ")";
		}
	}

	public enum Kind { Int, Bit, Float, Decimal, DateTime, Guid, NVarChar, VarBinary }

	public sealed class ColType
	{
		public string Name;
		public Kind Kind;
		public int Size = 4;
		public int Scale = -1;
		public bool Max;
		public bool Infer;

		public ColType Copy(string name)
		{
			var c = (ColType)MemberwiseClone();
			c.Name = name;
			return c;
		}
	}

	/// <summary>Conversions: wire values to SQLite storage, SQLite values to column types.</summary>
	public static class Values
	{
		/// <summary>
		/// Dates are kept to the millisecond only, so datetime2 values lose any digits below a
		/// millisecond, which SQL Server keeps down to 100 ns.
		/// </summary>
		public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static string Format(DateTime d) => d.ToString(DateFormat, Inv);

		public static string BaseType(string type)
		{
			if (type == null)
				return null;
			string b = type.Trim().Trim('[', ']').ToLowerInvariant();
			int p = b.IndexOf('(');
			if (p >= 0) b = b.Substring(0, p).Trim().TrimEnd(']');
			return b;
		}

		public static ColType ForType(string type)
		{
			string b = BaseType(type);
			switch (b)
			{
				case "int": return new ColType { Kind = Kind.Int, Size = 4 };
				case "bigint": return new ColType { Kind = Kind.Int, Size = 8 };
				case "smallint": return new ColType { Kind = Kind.Int, Size = 2 };
				case "tinyint": return new ColType { Kind = Kind.Int, Size = 1 };
				case "bit": return new ColType { Kind = Kind.Bit };
				case "float": case "real": case "double": return new ColType { Kind = Kind.Float };
				case "money": case "smallmoney": return new ColType { Kind = Kind.Decimal, Scale = 4 };
				case "decimal":
				case "numeric":
					var d = new ColType { Kind = Kind.Decimal };
					var m = System.Text.RegularExpressions.Regex.Match(type, @",\s*(\d+)");
					// A decimal or numeric declared without parentheses gets scale -1, which
					// Finish later infers from the data; SQL Server treats it as decimal(18,0).
					d.Scale = m.Success ? int.Parse(m.Groups[1].Value) : type.Contains('(') ? 0 : -1;
					return d;
				case "datetime": case "datetime2": case "smalldatetime": case "date": case "datetimeoffset": return new ColType { Kind = Kind.DateTime };
				case "uniqueidentifier": return new ColType { Kind = Kind.Guid };
				// time is handled as text here, while SQL Server returns it as its own time type.
				case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": case "xml": case "sysname": case "time": case "sql_variant":
					return new ColType { Kind = Kind.NVarChar, Infer = b == "sql_variant" };
				case "varbinary": case "binary": case "image": case "timestamp": case "rowversion": return new ColType { Kind = Kind.VarBinary };
				default: return null;
			}
		}

		/// <summary>A .NET value as SQLite stores it: long, double, string (dates and GUIDs as text) or byte[].</summary>
		public static object ToStorage(object v)
		{
			switch (v)
			{
				case null: return null;
				case DBNull _: return null;
				case bool b: return b ? 1L : 0L;
				case byte or sbyte or short or ushort or int or uint or long: return System.Convert.ToInt64(v, Inv);
				case ulong ul: return (long)ul;
				// decimal and money values are stored as double, so values with more than about 15
				// significant digits lose precision; SQL Server keeps decimals exact up to 38
				// digits.
				case float or double or decimal: return System.Convert.ToDouble(v, Inv);
				case DateTime d: return Format(d);
				// Only the local DateTime part is kept, so the offset of a datetimeoffset is lost,
				// unlike in SQL Server.
				case DateTimeOffset o: return Format(o.DateTime);
				case TimeSpan ts: return ts.ToString("c");
				case Guid g: return g.ToString("D").ToUpperInvariant();
				case char[] ch: return new string(ch);
				default: return v;
			}
		}

		/// <summary>Assignment to a variable or parameter of a declared type.</summary>
		public static object Coerce(object v, string type)
		{
			v = ToStorage(v);
			ColType ct = ForType(type);
			if (v == null || ct == null || ct.Infer)
				return v;
			object typed = Convert(v, ct);
			return typed is bool b ? (b ? 1L : 0L) : typed is decimal dec ? (double)dec : ToStorage(typed);
		}

		/// <summary>Completes the column types from the values and converts the rows for the wire.</summary>
		public static void Finish(List<ColType> cols, List<object[]> rows)
		{
			for (int i = 0; i < cols.Count; i++)
			{
				ColType c = cols[i];
				if (c.Infer)
				{
					var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
					if (vals.Any(v => v is byte[])) c.Kind = Kind.VarBinary;
					else if (vals.Count > 0 && vals.All(v => v is string s && s.Length == 23 && DateTime.TryParseExact(s, DateFormat, Inv, DateTimeStyles.None, out _)))
						c.Kind = Kind.DateTime;
					else if (vals.Any(v => v is string)) c.Kind = Kind.NVarChar;
					else if (vals.Any(v => v is double)) c.Kind = Kind.Float;
					else
					{
						c.Kind = Kind.Int;
						c.Size = vals.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? 4 : 8;
					}
				}
				if (c.Kind == Kind.Decimal && c.Scale < 0)
					c.Scale = rows.Select(r => r[i]).Where(v => v != null).Select(v => Scale((decimal)Convert(v, c))).DefaultIfEmpty(0).Max();
				foreach (object[] r in rows)
					r[i] = r[i] == null ? null : Convert(r[i], c);
				if (c.Kind == Kind.NVarChar)
					c.Max = rows.Any(r => r[i] is string s && s.Length > 4000);
				if (c.Kind == Kind.VarBinary)
					c.Max = rows.Any(r => r[i] is byte[] b && b.Length > 8000);
			}
		}

		static int Scale(decimal d)
		{
			d /= 1.000000000000000000000000000000000m;
			return Math.Min(10, (decimal.GetBits(d)[3] >> 16) & 0xFF);
		}

		public static object Convert(object v, ColType c)
		{
			try
			{
				switch (c.Kind)
				{
					case Kind.Int:
						// The result is a long whatever the Size, so a value beyond the int,
						// smallint or tinyint range raises no error here, whereas SQL Server
						// raises an arithmetic overflow.
						return v is long l ? l : v is double d ? (long)Math.Truncate(d) : v is string s ? (long)decimal.Parse(s.Trim(), NumberStyles.Float, Inv) : System.Convert.ToInt64(v, Inv);
					case Kind.Bit:
						if (v is string bs)
							return bs.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) || (double.TryParse(bs, NumberStyles.Float, Inv, out double bd) && bd != 0);
						return System.Convert.ToDouble(v, Inv) != 0;
					case Kind.Float:
						return v is string fs ? double.Parse(fs.Trim(), NumberStyles.Float, Inv) : System.Convert.ToDouble(v, Inv);
					case Kind.Decimal:
						return v is string ds ? decimal.Parse(ds.Trim(), NumberStyles.Float, Inv) : System.Convert.ToDecimal(v, Inv);
					case Kind.DateTime:
						if (v is string dts)
							return DateTime.Parse(dts, Inv, DateTimeStyles.AllowWhiteSpaces);
						return v is DateTime ? v : new DateTime(1900, 1, 1).AddDays(System.Convert.ToDouble(v, Inv));
					case Kind.Guid:
						return v is byte[] gb && gb.Length == 16 ? new Guid(gb) : v is Guid ? v : Guid.Parse(v.ToString());
					case Kind.NVarChar:
						return v is string ? v : v is double nd ? nd.ToString("R", Inv) : v is byte[] nb ? Encoding.Unicode.GetString(nb) : System.Convert.ToString(v, Inv);
					default:
						return v is byte[] ? v : v is string vs ? Encoding.Unicode.GetBytes(vs) : BitConverter.GetBytes(System.Convert.ToInt64(v, Inv)).Reverse().ToArray();
				}
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
			{
				throw new TsqlError(245, "Conversion failed when converting the value '" + v + "' to data type " + c.Kind.ToString().ToLowerInvariant() + ".");
			}
		}
	}
}
