// Stand-in for Microsoft SQL Server: the TDS 7.2-7.4 wire protocol (MS-TDS) as SqlClient uses it.
// PRELOGIN (no TLS: ENCRYPT_NOT_SUP), LOGIN7 (SQL logins; any name and password), SQLBatch, RPC
// (sp_executesql and procedures by name), transaction manager requests and attention.
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
	public sealed class TdsConnection
	{
		readonly Server server;
		readonly TcpClient client;
		NetworkStream net;
		int packetSize = 4096;
		uint tdsVersion = 0x74000004;
		string loginDb;
		public Session Session;
		public readonly TdsWriter W = new TdsWriter();

		public TdsConnection(Server server, TcpClient client)
		{
			this.server = server;
			this.client = client;
		}

		public void Kill()
		{
			try { client.Close(); } catch (Exception) { }
		}

		public void Run()
		{
			server.Register(this);
			try
			{
				net = client.GetStream();
				while (true)
				{
					byte type, status;
					byte[] payload = ReadMessage(out type, out status);
					if (payload == null)
						break;
					if (type == 0x12)
					{
						PreLogin();
						continue;
					}
					if (type == 0x10)
					{
						if (!Login(payload))
							break;
						continue;
					}
					if (Session == null)
						break;
					else if (type == 0x06)
						W.Done(0xFD, 0x20, 0, 0);
					else
					{
						if ((status & 0x18) != 0)
							Session.Reset(loginDb, (status & 0x10) != 0);
						if (type == 0x01)
							Session.ExecuteBatch(Encoding.Unicode.GetString(payload, SkipHeaders(payload), payload.Length - SkipHeaders(payload)));
						else if (type == 0x03)
							Session.ExecuteRpc(ReadRpc(payload));
						else if (type == 0x0E)
							Transaction(payload);
						else
						{
							W.Error(new TsqlError(40000, "Unsupported TDS request type " + type + "."));
							W.Done(0xFD, 0x02, 0, 0);
						}
					}
					W.Flush(net, packetSize);
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
			catch (Exception e)
			{
				Console.Error.WriteLine("connection failed: " + e);
			}
			finally
			{
				Session?.Close();
				server.Unregister(this);
				Kill();
			}
		}

		byte[] ReadMessage(out byte type, out byte status)
		{
			var ms = new MemoryStream();
			type = 0;
			status = 0;
			var header = new byte[8];
			bool first = true;
			while (true)
			{
				if (!ReadExact(header, 8))
					return null;
				if (first)
				{
					type = header[0];
					status = header[1];
					first = false;
				}
				int len = (header[2] << 8) | header[3];
				if (len < 8)
					return null;
				var body = new byte[len - 8];
				if (!ReadExact(body, body.Length))
					return null;
				ms.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					return ms.ToArray();
			}
		}

		bool ReadExact(byte[] buf, int count)
		{
			int got = 0;
			while (got < count)
			{
				int n = net.Read(buf, got, count - got);
				if (n <= 0)
					return false;
				got += n;
			}
			return true;
		}

		int SkipHeaders(byte[] p)
		{
			if (tdsVersion < 0x72000000 || p.Length < 4)
				return 0;
			int total = BitConverter.ToInt32(p, 0);
			return total >= 4 && total <= p.Length ? total : 0;
		}

		void PreLogin()
		{
			// Options: VERSION, ENCRYPTION (NOT_SUP: no TLS), INSTOPT, THREADID, MARS, terminator.
			byte[][] data =
			{
				new byte[] { 15, 0, 0x07, 0xD0, 0, 0 },
				new byte[] { 0x02 },
				new byte[] { 0x00 },
				new byte[] { 0, 0, 0, 0 },
				new byte[] { 0x00 },
			};
			var ms = new MemoryStream();
			int offset = data.Length * 5 + 1;
			for (int i = 0; i < data.Length; i++)
			{
				ms.WriteByte((byte)i);
				ms.WriteByte((byte)(offset >> 8));
				ms.WriteByte((byte)offset);
				ms.WriteByte(0);
				ms.WriteByte((byte)data[i].Length);
				offset += data[i].Length;
			}
			ms.WriteByte(0xFF);
			foreach (byte[] d in data)
				ms.Write(d, 0, d.Length);
			W.Raw(ms.ToArray());
			W.FlushRaw(net);
		}

		bool Login(byte[] p)
		{
			uint version = BitConverter.ToUInt32(p, 4);
			tdsVersion = version >= 0x74000004 || version < 0x72000000 ? 0x74000004 : version;
			int requested = BitConverter.ToInt32(p, 8);
			bool integrated = (p[25] & 0x80) != 0;
			string Field(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
			string user = Field(40);
			string database = Field(68);
			// Integrated authentication is always refused here, unlike SQL Server, which also
			// accepts Windows logins.
			if (integrated)
			{
				W.Error(new TsqlError(18452, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication. "
					+ "(The SQL Server stand-in accepts SQL logins only: use User ID=...;Password=... in the connection string.)", 14));
				W.Done(0xFD, 0x02, 0, 0);
				W.Flush(net, 4096);
				return false;
			}
			string db = server.Find(string.IsNullOrEmpty(database) ? "master" : database);
			if (db == null)
			{
				W.Error(new TsqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 11));
				W.Error(new TsqlError(18456, "Login failed for user '" + user + "'.", 14));
				W.Done(0xFD, 0x02, 0, 0);
				W.Flush(net, 4096);
				return false;
			}
			loginDb = db;
			Session = new Session(server, this, db, string.IsNullOrEmpty(user) ? "sa" : user);
			W.EnvChange(1, db, "master");
			W.Info(5701, "Changed database context to '" + db + "'.");
			W.EnvChange(7, TdsWriter.Collation, new byte[0]);
			W.EnvChange(2, "us_english", "");
			W.LoginAck(tdsVersion);
			int size = requested < 512 ? 4096 : Math.Min(requested, 32767);
			W.EnvChange(4, size.ToString(), "4096");
			W.Done(0xFD, 0, 0, 0);
			W.Flush(net, 4096);
			packetSize = size;
			return true;
		}

		void Transaction(byte[] p)
		{
			var r = new ByteReader(p, SkipHeaders(p));
			int request = r.U16();
			if (server.Trace)
				Console.Error.WriteLine("[" + Session.Spid + " transaction manager] request " + request);
			// Names are B_VARCHAR-like with the length in bytes, as SqlClient writes them.
			string Name() => r.Pos < p.Length ? r.Ucs(r.Byte() / 2) : "";
			try
			{
				switch (request)
				{
					case 5:
						if (r.Pos < p.Length)
							r.Byte();
						string begin = Name();
						Session.BeginTran(begin.Length == 0 ? null : begin);
						break;
					case 7:
					case 8:
						string name = Name();
						bool beginNew = r.Pos < p.Length && (r.Byte() & 1) != 0;
						if (request == 7)
							Session.CommitTran(true);
						else
							Session.RollbackTran(name);
						if (beginNew)
							Session.BeginTran();
						break;
					case 9:
						Session.SaveTran(Name());
						break;
					default:
						// Only begin, commit, rollback and save requests are handled. Distributed
						// transaction manager requests, such as getting the DTC address or
						// propagating a transaction, are accepted by SQL Server but fail here with
						// error 8509.
						throw new TsqlError(8509, "Distributed transactions are not supported by the SQL Server stand-in.");
				}
				W.Done(0xFD, 0, 0, 0);
			}
			catch (TsqlError e)
			{
				W.Error(e);
				W.Done(0xFD, 0x02, 0, 0);
			}
		}

		List<RpcCall> ReadRpc(byte[] p)
		{
			var calls = new List<RpcCall>();
			var r = new ByteReader(p, SkipHeaders(p));
			while (r.Pos < p.Length)
			{
				var call = new RpcCall();
				int nameLen = r.U16();
				if (nameLen == 0xFFFF)
					call.ProcId = r.U16();
				else
					call.Name = r.Ucs(nameLen);
				r.U16();
				while (r.Pos < p.Length && p[r.Pos] != 0x80 && p[r.Pos] != 0xFF && p[r.Pos] != 0xFE)
					call.Params.Add(ReadParam(r));
				calls.Add(call);
				if (r.Pos < p.Length)
					r.Byte();
			}
			return calls;
		}

		static RpcParam ReadParam(ByteReader r)
		{
			var p = new RpcParam { Name = r.Ucs(r.Byte()), Status = r.Byte() };
			byte t = r.Byte();
			int len;
			switch (t)
			{
				case 0x1F: p.Type = "int"; break;
				case 0x30: p.Type = "tinyint"; p.Value = (long)r.Byte(); break;
				case 0x34: p.Type = "smallint"; p.Value = (long)(short)r.U16(); break;
				case 0x38: p.Type = "int"; p.Value = (long)r.I32(); break;
				case 0x7F: p.Type = "bigint"; p.Value = r.I64(); break;
				case 0x32: p.Type = "bit"; p.Value = (long)(r.Byte() != 0 ? 1 : 0); break;
				case 0x3E: p.Type = "float"; p.Value = BitConverter.Int64BitsToDouble(r.I64()); break;
				case 0x3B: p.Type = "real"; p.Value = (double)BitConverter.Int32BitsToSingle(r.I32()); break;
				case 0x3D: p.Type = "datetime"; p.Value = Values.ToStorage(ReadDateTime(r, 8)); break;
				case 0x3A: p.Type = "datetime"; p.Value = Values.ToStorage(ReadDateTime(r, 4)); break;
				case 0x3C: p.Type = "money"; p.Value = (double)ReadMoney(r, 8); break;
				case 0x7A: p.Type = "money"; p.Value = (double)ReadMoney(r, 4); break;
				case 0x26:
				case 0x68:
				case 0x6D:
				case 0x6F:
				case 0x6E:
				case 0x24:
					int max = r.Byte();
					p.Type = t == 0x26 ? (max == 8 ? "bigint" : max == 2 ? "smallint" : max == 1 ? "tinyint" : "int")
						: t == 0x68 ? "bit" : t == 0x6D ? (max == 4 ? "real" : "float") : t == 0x6F ? "datetime" : t == 0x6E ? "money" : "uniqueidentifier";
					len = r.Byte();
					if (len == 0)
						break;
					if (t == 0x26)
						p.Value = len == 1 ? r.Byte() : len == 2 ? (short)r.U16() : len == 4 ? r.I32() : r.I64();
					else if (t == 0x68)
						p.Value = (long)(r.Byte() != 0 ? 1 : 0);
					else if (t == 0x6D)
						p.Value = len == 4 ? BitConverter.Int32BitsToSingle(r.I32()) : BitConverter.Int64BitsToDouble(r.I64());
					else if (t == 0x6F)
						p.Value = Values.ToStorage(ReadDateTime(r, len));
					else if (t == 0x6E)
						p.Value = (double)ReadMoney(r, len);
					else
						p.Value = Values.ToStorage(new Guid(r.Bytes(16)));
					p.Value = Values.ToStorage(p.Value);
					break;
				case 0x6A:
				case 0x6C:
					r.Byte();
					r.Byte();
					int scale = r.Byte();
					p.Type = "decimal";
					len = r.Byte();
					if (len > 0)
					{
						bool positive = r.Byte() == 1;
						var mag = new BigInteger(r.Bytes(len - 1).Concat(new byte[] { 0 }).ToArray());
						double d = (double)mag / Math.Pow(10, scale);
						p.Value = positive ? d : -d;
					}
					break;
				case 0x28:
					p.Type = "date";
					if (r.Byte() == 3)
						p.Value = Values.ToStorage(new DateTime(1, 1, 1).AddDays(ReadUInt(r, 3)));
					break;
				case 0x29:
				case 0x2A:
				case 0x2B:
					int s = r.Byte();
					p.Type = t == 0x29 ? "time" : "datetime2";
					len = r.Byte();
					if (len == 0)
						break;
					int timeLen = s <= 2 ? 3 : s <= 4 ? 4 : 5;
					var time = TimeSpan.FromTicks((long)(ReadUInt(r, timeLen) * Math.Pow(10, 7 - s)));
					if (t == 0x29)
					{
						p.Value = time.ToString("c");
						break;
					}
					DateTime dt = new DateTime(1, 1, 1).AddDays(ReadUInt(r, 3)).Add(time);
					if (t == 0x2B)
						dt = dt.AddMinutes((short)r.U16());
					p.Value = Values.ToStorage(dt);
					break;
				case 0xA5:
				case 0xAD:
				case 0xA7:
				case 0xAF:
				case 0xE7:
				case 0xEF:
					int maxLen = r.U16();
					bool text = t != 0xA5 && t != 0xAD;
					if (text)
						r.Bytes(5);
					p.Type = text ? "nvarchar" : "varbinary";
					byte[] raw = maxLen == 0xFFFF ? ReadPlp(r) : ReadShortLen(r);
					if (raw != null)
						p.Value = !text ? raw : (t == 0xE7 || t == 0xEF) ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
					break;
				case 0x23:
				case 0x63:
				case 0x22:
					r.I32();
					if (t != 0x22)
						r.Bytes(5);
					p.Type = t == 0x22 ? "varbinary" : "nvarchar";
					len = r.I32();
					if (len >= 0)
					{
						byte[] b = r.Bytes(len);
						p.Value = t == 0x22 ? b : t == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
					}
					break;
				case 0xF1:
					if (r.Byte() != 0)
					{
						r.Ucs(r.Byte());
						r.Ucs(r.Byte());
						r.Ucs(r.U16());
					}
					p.Type = "nvarchar";
					byte[] xml = ReadPlp(r);
					if (xml != null)
						p.Value = Encoding.Unicode.GetString(xml);
					break;
				default:
					throw new TsqlError(8016, "The SQL Server stand-in does not support parameter type 0x" + t.ToString("X2") + " (parameter " + p.Name + ").");
			}
			return p;
		}

		static ulong ReadUInt(ByteReader r, int n)
		{
			ulong v = 0;
			for (int i = 0; i < n; i++)
				v |= (ulong)r.Byte() << (8 * i);
			return v;
		}

		static DateTime ReadDateTime(ByteReader r, int len)
		{
			if (len == 4)
				return new DateTime(1900, 1, 1).AddDays(r.U16()).AddMinutes(r.U16());
			int days = r.I32();
			uint ticks = (uint)r.I32();
			return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * 10000000.0 / 300 / 10000) * 10000);
		}

		static decimal ReadMoney(ByteReader r, int len)
		{
			if (len == 4)
				return r.I32() / 10000m;
			long hi = r.I32();
			long lo = (uint)r.I32();
			return ((hi << 32) | lo) / 10000m;
		}

		static byte[] ReadShortLen(ByteReader r)
		{
			int len = r.U16();
			return len == 0xFFFF ? null : r.Bytes(len);
		}

		static byte[] ReadPlp(ByteReader r)
		{
			ulong total = (ulong)r.I64();
			if (total == ulong.MaxValue)
				return null;
			var ms = new MemoryStream();
			while (true)
			{
				int chunk = r.I32();
				if (chunk == 0)
					break;
				ms.Write(r.Bytes(chunk), 0, chunk);
			}
			return ms.ToArray();
		}
	}

	public sealed class RpcCall
	{
		public string Name;
		public int ProcId;
		public readonly List<RpcParam> Params = new List<RpcParam>();
	}

	public sealed class RpcParam
	{
		public string Name;
		public byte Status;
		public string Type;
		public object Value;
		public bool IsOutput => (Status & 1) != 0;
	}

	public sealed class ByteReader
	{
		readonly byte[] b;
		public int Pos;

		public ByteReader(byte[] b, int pos)
		{
			this.b = b;
			Pos = pos;
		}

		void Need(int n)
		{
			if (Pos + n > b.Length)
				throw new TsqlError(4002, "The incoming tabular data stream (TDS) protocol stream is incorrect.");
		}

		public byte Byte() { Need(1); return b[Pos++]; }
		public int U16() { Need(2); Pos += 2; return BitConverter.ToUInt16(b, Pos - 2); }
		public int I32() { Need(4); Pos += 4; return BitConverter.ToInt32(b, Pos - 4); }
		public long I64() { Need(8); Pos += 8; return BitConverter.ToInt64(b, Pos - 8); }
		public byte[] Bytes(int n) { Need(n); Pos += n; return b.Skip(Pos - n).Take(n).ToArray(); }
		public string Ucs(int chars) { Need(chars * 2); Pos += chars * 2; return Encoding.Unicode.GetString(b, Pos - chars * 2, chars * 2); }
	}

	/// <summary>Builds one response (a token stream) and sends it in packets.</summary>
	public sealed class TdsWriter
	{
		// SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, ignore case/kana/width, sort id 52.
		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		MemoryStream ms = new MemoryStream();
		long lastDone = -1;

		void B(int v) => ms.WriteByte((byte)v);
		void U16(int v) { B(v); B(v >> 8); }
		void I32(int v) { U16(v); U16(v >> 16); }
		void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
		void Raw(byte[] v, int n) => ms.Write(v, 0, n);
		public void Raw(byte[] v) => ms.Write(v, 0, v.Length);
		void BVarChar(string s) { s = s.Length > 255 ? s.Substring(0, 255) : s; B(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
		void UsVarChar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

		byte[] Token(Action body)
		{
			var saved = ms;
			ms = new MemoryStream();
			body();
			byte[] result = ms.ToArray();
			ms = saved;
			return result;
		}

		public void Done(byte token, int status, int curCmd, long count)
		{
			lastDone = ms.Length;
			B(token);
			U16(status | 0x01);
			U16(curCmd);
			I64(count);
		}

		public void Error(TsqlError e) => Message(e.Class >= 11 ? (byte)0xAA : (byte)0xAB, e.Number, e.Class, e.Message);

		public void Info(int number, string message) => Message(0xAB, number, 0, message);

		void Message(byte token, int number, int cls, string message)
		{
			if (message.Length > 4000)
				message = message.Substring(0, 4000);
			byte[] body = Token(() =>
			{
				I32(number);
				B(1);
				B(cls);
				UsVarChar(message);
				BVarChar("SQLSTANDIN");
				BVarChar("");
				I32(1);
			});
			B(token);
			U16(body.Length);
			Raw(body);
		}

		public void EnvChange(int type, string newValue, string oldValue)
		{
			byte[] body = Token(() => { B(type); BVarChar(newValue); BVarChar(oldValue); });
			B(0xE3);
			U16(body.Length);
			Raw(body);
		}

		public void EnvChange(int type, byte[] newValue, byte[] oldValue)
		{
			B(0xE3);
			U16(3 + newValue.Length + oldValue.Length);
			B(type);
			B(newValue.Length);
			Raw(newValue);
			B(oldValue.Length);
			Raw(oldValue);
		}

		public void LoginAck(uint tdsVersion)
		{
			byte[] body = Token(() =>
			{
				B(1);
				B((int)(tdsVersion >> 24));
				B((int)(tdsVersion >> 16));
				B((int)(tdsVersion >> 8));
				B((int)tdsVersion);
				BVarChar("Microsoft SQL Server");
				// The program version in LOGINACK is a fixed value, whereas SQL Server reports its
				// own build.
				B(15);
				B(0);
				B(0x07);
				B(0xD0);
			});
			B(0xAD);
			U16(body.Length);
			Raw(body);
		}

		public void ReturnStatus(int value)
		{
			B(0x79);
			I32(value);
		}

		public void ReturnValue(int ordinal, string name, ColType type, object value)
		{
			B(0xAC);
			U16(ordinal);
			BVarChar(name);
			B(1);
			I32(0);
			U16(0x0001);
			TypeInfo(type);
			Value(type, value);
		}

		public void ColMetadata(IList<ColType> cols)
		{
			B(0x81);
			U16(cols.Count);
			foreach (ColType c in cols)
			{
				I32(0);
				U16(0x0001 | 0x0008);
				TypeInfo(c);
				BVarChar(c.Name ?? "");
			}
		}

		public void Row(IList<ColType> cols, object[] values)
		{
			B(0xD1);
			for (int i = 0; i < cols.Count; i++)
				Value(cols[i], values[i]);
		}

		void TypeInfo(ColType c)
		{
			switch (c.Kind)
			{
				case Kind.Int: B(0x26); B(c.Size); break;
				case Kind.Bit: B(0x68); B(1); break;
				case Kind.Float: B(0x6D); B(8); break;
				// Decimal columns are always described with precision 38 and the 17-byte length.
				// SQL Server sends each column's declared precision and the length that matches
				// it.
				case Kind.Decimal: B(0x6A); B(17); B(38); B(c.Scale); break;
				case Kind.DateTime: B(0x6F); B(8); break;
				case Kind.Guid: B(0x24); B(16); break;
				case Kind.NVarChar: B(0xE7); U16(c.Max ? 0xFFFF : 8000); Raw(Collation); break;
				default: B(0xA5); U16(c.Max ? 0xFFFF : 8000); break;
			}
		}

		void Value(ColType c, object v)
		{
			if (v == null)
			{
				if (c.Kind == Kind.NVarChar || c.Kind == Kind.VarBinary)
				{
					if (c.Max)
						I64(-1);
					else
						U16(0xFFFF);
				}
				else
					B(0);
				return;
			}
			switch (c.Kind)
			{
				case Kind.Int:
					long l = (long)v;
					B(c.Size);
					if (c.Size == 1) B((int)l);
					else if (c.Size == 2) U16((int)l);
					else if (c.Size == 4) I32((int)l);
					else I64(l);
					break;
				case Kind.Bit: B(1); B((bool)v ? 1 : 0); break;
				case Kind.Float: B(8); I64(BitConverter.DoubleToInt64Bits((double)v)); break;
				case Kind.Decimal:
					decimal d = Math.Round((decimal)v, c.Scale, MidpointRounding.AwayFromZero);
					var unscaled = new BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, c.Scale));
					byte[] mag = unscaled.ToByteArray();
					B(17);
					B(d < 0 ? 0 : 1);
					for (int i = 0; i < 16; i++)
						B(i < mag.Length ? mag[i] : 0);
					break;
				case Kind.DateTime:
					var dt = (DateTime)v;
					int days = (int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays;
					long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
					if (ticks >= 25920000)
						ticks = 25919999;
					B(8);
					I32(days);
					I32((int)ticks);
					break;
				case Kind.Guid: B(16); Raw(((Guid)v).ToByteArray()); break;
				default:
					byte[] data = c.Kind == Kind.NVarChar ? Encoding.Unicode.GetBytes((string)v) : (byte[])v;
					if (!c.Max)
					{
						U16(data.Length);
						Raw(data);
						break;
					}
					I64(data.Length);
					if (data.Length > 0)
					{
						I32(data.Length);
						Raw(data);
					}
					I32(0);
					break;
			}
		}

		/// <summary>Sends the response: the last DONE token loses its DONE_MORE bit.</summary>
		public void Flush(Stream net, int packetSize)
		{
			if (lastDone < 0 || lastDone + 13 != ms.Length)
				Done(0xFD, 0, 0, 0);
			byte[] buf = ms.GetBuffer();
			buf[lastDone + 1] &= 0xFE;
			if (Environment.GetEnvironmentVariable("SQLSTANDIN_DUMP") == "1")
				Console.Error.WriteLine("[response] " + BitConverter.ToString(buf, 0, (int)ms.Length));
			Send(net, packetSize, buf, (int)ms.Length);
		}

		public void FlushRaw(Stream net) => Send(net, 4096, ms.GetBuffer(), (int)ms.Length);

		void Send(Stream net, int packetSize, byte[] data, int length)
		{
			int pos = 0;
			byte id = 1;
			var packet = new byte[packetSize];
			do
			{
				int n = Math.Min(packetSize - 8, length - pos);
				packet[0] = 0x04;
				packet[1] = (byte)(pos + n >= length ? 0x01 : 0x00);
				packet[2] = (byte)((n + 8) >> 8);
				packet[3] = (byte)(n + 8);
				packet[4] = 0;
				packet[5] = 0;
				packet[6] = id++;
				packet[7] = 0;
				Buffer.BlockCopy(data, pos, packet, 8, n);
				net.Write(packet, 0, n + 8);
				pos += n;
			}
			while (pos < length);
			net.Flush();
			ms = new MemoryStream();
			lastDone = -1;
		}
	}
}
