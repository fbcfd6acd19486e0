// Stand-in for Windows Installer's transform engine (MsiDatabaseApplyTransform), used by the DTF stand-in's
// Database.ApplyTransform. libmsi 0.101 has libmsi_database_apply_transform, but it cuts the table-name prefix of
// the transform's streams short (one byte of three) and so finds no table; here the .mst storage is read with
// libgsf and its string pool, _Tables, _Columns and table rows are applied as SQL through libmsi.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;

namespace LibmsiInterop
{
	internal static class TransformApplier
	{
		private const string Gsf = "libgsf-1.so.114";
		internal static readonly byte[] TransformClsid = { 0x82, 0x10, 0x0c, 0, 0, 0, 0, 0, 0xc0, 0, 0, 0, 0, 0, 0, 0x46 };
		// Column type bits of _Columns.Type.
		internal const int TypePersistent = 0x100, TypeLocalizable = 0x200, TypeNullable = 0x1000, TypeKey = 0x2000;

		[DllImport(Gsf)] private static extern IntPtr gsf_input_stdio_new(byte[] filename, out IntPtr error);
		[DllImport(Gsf)] private static extern IntPtr gsf_infile_msole_new(IntPtr source, out IntPtr error);
		[DllImport(Gsf)] private static extern bool gsf_infile_msole_get_class_id(IntPtr infile, byte[] res);
		[DllImport(Gsf)] private static extern int gsf_infile_num_children(IntPtr infile);
		[DllImport(Gsf)] private static extern IntPtr gsf_infile_name_by_index(IntPtr infile, int i);
		[DllImport(Gsf)] private static extern IntPtr gsf_infile_child_by_index(IntPtr infile, int i);
		[DllImport(Gsf)] private static extern IntPtr gsf_infile_child_by_name(IntPtr infile, byte[] name);
		[DllImport(Gsf)] private static extern long gsf_input_size(IntPtr input);
		[DllImport(Gsf)] private static extern IntPtr gsf_input_read(IntPtr input, UIntPtr count, byte[] buffer);
		[DllImport("libglib-2.0.so.0")] private static extern void g_error_free(IntPtr error);
		[DllImport("libmsi.so.0")] private static extern IntPtr libmsi_database_get_primary_keys(IntPtr db, byte[] table, out IntPtr error);
		[DllImport("libmsi.so.0")] private static extern bool libmsi_record_load_stream(IntPtr rec, uint field, byte[] filename);

		internal sealed class Column
		{
			public string Name, Type;
			public bool IsString, IsBinary, IsKey;
			public int Width;
		}

		/// <summary>Applies the transform to the open database; unsuppressed error conditions throw InstallerException.</summary>
		internal static void Apply(GObjectHandle db, string transformFile, TransformErrors suppress)
		{
			// Only the five conditions about tables and rows that are missing or already exist
			// ever reach Context.Fail, so the ChangeCodePage and ViewTransform flags in suppress
			// have no effect in this stub. Windows Installer instead fails on a codepage mismatch
			// unless ChangeCodePage is suppressed, and with ViewTransform it records the
			// transform's changes in a _TransformView table rather than only applying them.
			Dictionary<string, byte[]> streams = ReadStorage(transformFile);
			bool longRefs;
			string[] strings = ReadStringPool(streams, out longRefs);
			var tx = new Context { Db = db, Streams = streams, Strings = strings, RefBytes = longRefs ? 3 : 2, Suppress = suppress };

			// _Tables and _Columns first, so that new tables and columns exist before their rows arrive.
			var newTables = new List<string>();
			byte[] data;
			if (streams.TryGetValue("\u4840_Tables", out data)) ApplyTables(tx, data, newTables);
			if (streams.TryGetValue("\u4840_Columns", out data)) ApplyColumns(tx, data, newTables);
			foreach (var stream in streams)
			{
				string name = stream.Key;
				if (name[0] != '\u4840') continue;
				name = name.Substring(1);
				if (name == "_StringPool" || name == "_StringData" || name == "_Tables" || name == "_Columns") continue;
				ApplyRows(tx, name, stream.Value);
			}
		}

		private sealed class Context
		{
			public GObjectHandle Db;
			public Dictionary<string, byte[]> Streams;
			public string[] Strings;
			public int RefBytes;
			public TransformErrors Suppress;

			public void Fail(TransformErrors condition, string message)
			{
				if ((Suppress & condition) == 0) throw new InstallerException("The transform cannot be applied: " + message + ".");
			}
		}

		/// <summary>The streams of a transform by decoded name; of any storage (no class check) with a filter, or of a sub-storage (a patch's transform).</summary>
		internal static Dictionary<string, byte[]> ReadStorage(string file, Func<string, bool> wanted = null, string substorage = null)
		{
			IntPtr error;
			IntPtr input = gsf_input_stdio_new(Encoding.UTF8.GetBytes(file + "\0"), out error);
			if (error != IntPtr.Zero) g_error_free(error);
			if (input == IntPtr.Zero) throw new InstallerException("Cannot open transform " + file + ".");
			IntPtr storage = gsf_infile_msole_new(input, out error);
			Native.g_object_unref(input);
			if (error != IntPtr.Zero) g_error_free(error);
			if (storage == IntPtr.Zero) throw new InstallerException(file + " is not a structured storage file.");
			IntPtr parent = IntPtr.Zero;
			if (substorage != null)
			{
				parent = storage;
				storage = gsf_infile_child_by_name(parent, Encoding.UTF8.GetBytes(substorage + "\0"));
				if (storage == IntPtr.Zero || gsf_infile_num_children(storage) < 0)
				{
					if (storage != IntPtr.Zero) Native.g_object_unref(storage);
					Native.g_object_unref(parent);
					throw new InstallerException(file + " has no storage " + substorage + ".");
				}
			}
			try
			{
				var clsid = new byte[16];
				if (wanted == null && substorage == null && (!gsf_infile_msole_get_class_id(storage, clsid) || !clsid.SequenceEqual(TransformClsid)))
					throw new InstallerException(file + " is not a Windows Installer transform.");
				var streams = new Dictionary<string, byte[]>();
				int count = gsf_infile_num_children(storage);
				for (int i = 0; i < count; i++)
				{
					string name = DecodeName(Utf8At(gsf_infile_name_by_index(storage, i)));
					if (wanted != null && !wanted(name)) continue;
					IntPtr child = gsf_infile_child_by_index(storage, i);
					if (child == IntPtr.Zero) continue;
					try
					{
						var bytes = new byte[gsf_input_size(child)];
						if (bytes.Length > 0 && gsf_input_read(child, (UIntPtr)bytes.Length, bytes) == IntPtr.Zero)
							throw new InstallerException("Cannot read stream " + name + " of transform " + file + ".");
						streams[name] = bytes;
					}
					finally
					{
						Native.g_object_unref(child);
					}
				}
				return streams;
			}
			finally
			{
				Native.g_object_unref(storage);
				if (parent != IntPtr.Zero) Native.g_object_unref(parent);
			}
		}

		private static string Utf8At(IntPtr p)
		{
			var bytes = new List<byte>();
			for (int i = 0; ; i++)
			{
				byte b = Marshal.ReadByte(p, i);
				if (b == 0) break;
				bytes.Add(b);
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}

		internal const string NameCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz._";

		/// <summary>Stream names pack two characters of [0-9A-Za-z._] into one of 0x3800-0x47FF, one into 0x4800-0x483F; 0x4840 marks tables.</summary>
		private static string DecodeName(string encoded)
		{
			const string set = NameCharacters;
			var sb = new StringBuilder();
			foreach (char c in encoded)
			{
				if (c >= 0x3800 && c < 0x4800) sb.Append(set[(c - 0x3800) & 0x3f]).Append(set[((c - 0x3800) >> 6) & 0x3f]);
				else if (c >= 0x4800 && c < 0x4840) sb.Append(set[c - 0x4800]);
				else sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>String ids start at 1; _StringPool holds (length, refcount) pairs after a codepage header.</summary>
		private static string[] ReadStringPool(Dictionary<string, byte[]> streams, out bool longRefs)
		{
			byte[] pool, data;
			if (!streams.TryGetValue("\u4840_StringPool", out pool) || !streams.TryGetValue("\u4840_StringData", out data) || pool.Length < 4)
				throw new InstallerException("The transform has no string pool.");
			int codepage = BitConverter.ToUInt16(pool, 0) | ((BitConverter.ToUInt16(pool, 2) & 0x7fff) << 16);
			longRefs = (BitConverter.ToUInt16(pool, 2) & 0x8000) != 0;
			Encoding encoding;
			try { encoding = Encoding.GetEncoding(codepage == 0 ? 1252 : codepage); }
			catch (Exception) { encoding = Encoding.UTF8; }

			int entries = pool.Length / 4;
			var strings = new List<string> { null };
			int offset = 0;
			for (int i = 1; i < entries; )
			{
				int length = BitConverter.ToUInt16(pool, i * 4), refs = BitConverter.ToUInt16(pool, i * 4 + 2);
				if (length == 0 && refs == 0) { strings.Add(null); i++; continue; }
				if (length == 0 && i + 1 < entries)
				{
					// A string over 64K: the next entry holds its length (low word, high word).
					length = BitConverter.ToUInt16(pool, (i + 1) * 4) | (BitConverter.ToUInt16(pool, (i + 1) * 4 + 2) << 16);
					i += 2;
				}
				else
				{
					i++;
				}
				if (offset + length > data.Length) throw new InstallerException("The transform's string pool is damaged.");
				strings.Add(encoding.GetString(data, offset, length));
				offset += length;
			}
			return strings.ToArray();
		}

		/// <summary>One transform row: the mask and the values of the fields present (null where absent or null).</summary>
		private static List<KeyValuePair<int, object[]>> ReadRows(Context tx, byte[] data, IList<Column> columns)
		{
			var rows = new List<KeyValuePair<int, object[]>>();
			for (int n = 0; n + 2 <= data.Length; )
			{
				int mask = BitConverter.ToUInt16(data, n);
				n += 2;
				var values = new object[columns.Count];
				var present = new bool[columns.Count];
				for (int i = 0; i < columns.Count; i++)
				{
					// Low bit set: the first (mask >> 8) columns follow; otherwise keys plus the columns whose bit is set.
					present[i] = (mask & 1) != 0 ? i < (mask >> 8) : columns[i].IsKey || (i < 16 && (mask & (1 << i)) != 0);
					if (!present[i]) continue;
					int size = columns[i].IsString && !columns[i].IsBinary ? tx.RefBytes : columns[i].IsBinary ? 2 : columns[i].Width;
					if (n + size > data.Length) throw new InstallerException("The transform's row data is damaged.");
					uint raw = 0;
					for (int b = size - 1; b >= 0; b--) raw = (raw << 8) | data[n + b];
					n += size;
					if (columns[i].IsBinary) values[i] = null;
					else if (columns[i].IsString) values[i] = raw < tx.Strings.Length ? tx.Strings[raw] : null;
					else if (raw != 0) values[i] = size == 2 ? (int)raw - 0x8000 : (int)(raw ^ 0x80000000);
				}
				rows.Add(new KeyValuePair<int, object[]>(mask, values.Select((v, i) => present[i] ? v : Absent).ToArray()));
			}
			return rows;
		}

		private static readonly object Absent = new object();

		private static bool TableExists(GObjectHandle db, string table)
		{
			return Count(db, "SELECT `Name` FROM `_Tables` WHERE `Name` = ?", new object[] { table }) > 0;
		}

		private static int Count(GObjectHandle db, string sql, IList<object> values)
		{
			using (GObjectHandle query = Native.Query(db, sql))
			using (GObjectHandle rec = Native.ParameterRecord(values))
			{
				Native.Execute(query, rec, sql);
				int n = 0;
				GObjectHandle row;
				while ((row = Native.Fetch(query, sql)) != null) { row.Dispose(); n++; }
				return n;
			}
		}

		private static void Run(Context tx, string sql, IList<object> values, IList<string> streamFiles = null)
		{
			using (GObjectHandle query = Native.Query(tx.Db, sql))
			using (GObjectHandle rec = Native.ParameterRecord(values) ?? Native.NewRecord(0))
			{
				for (int i = 0; streamFiles != null && i < streamFiles.Count; i++)
				{
					if (streamFiles[i] != null && !libmsi_record_load_stream(rec.Ptr, (uint)(i + 1), Encoding.UTF8.GetBytes(streamFiles[i] + "\0")))
						throw new InstallerException("Cannot load stream data for \"" + sql + "\".");
				}
				Native.Execute(query, rec, sql);
			}
		}

		private static void ApplyTables(Context tx, byte[] data, List<string> newTables)
		{
			var columns = new[] { new Column { Name = "Name", IsString = true, IsKey = true } };
			foreach (var row in ReadRows(tx, data, columns))
			{
				string table = (string)row.Value[0];
				bool exists = TableExists(tx.Db, table);
				if (row.Key == 0)
				{
					if (exists) Run(tx, "DROP TABLE `" + table + "`", null);
					else tx.Fail(TransformErrors.DelMissingTable, "table " + table + " to delete does not exist");
				}
				else if (exists) tx.Fail(TransformErrors.AddExistingTable, "table " + table + " to add already exists");
				else newTables.Add(table);
			}
		}

		/// <summary>New tables are created, and new columns added, from the _Columns rows (Table, Number, Name, Type).</summary>
		private static void ApplyColumns(Context tx, byte[] data, List<string> newTables)
		{
			var columns = new[]
			{
				new Column { Name = "Table", IsString = true, IsKey = true }, new Column { Name = "Number", Width = 2, IsKey = true },
				new Column { Name = "Name", IsString = true }, new Column { Name = "Type", Width = 2 },
			};
			var added = new Dictionary<string, List<KeyValuePair<string, int>>>();
			foreach (var row in ReadRows(tx, data, columns))
			{
				string table = (string)row.Value[0];
				if (row.Key == 0)
				{
					if (TableExists(tx.Db, table)) throw new NotSupportedException("Removing a column (" + table + ") in a transform is not supported by libmsi.");
					continue;
				}
				if (!(row.Value[2] is string) || !(row.Value[3] is int)) continue;
				List<KeyValuePair<string, int>> list;
				if (!added.TryGetValue(table, out list)) added[table] = list = new List<KeyValuePair<string, int>>();
				list.Add(new KeyValuePair<string, int>((string)row.Value[2], (int)row.Value[3]));
			}
			foreach (var table in added)
			{
				if (newTables.Contains(table.Key))
				{
					var keys = table.Value.Where(c => (c.Value & TypeKey) != 0).Select(c => "`" + c.Key + "`");
					Run(tx, "CREATE TABLE `" + table.Key + "` (" + string.Join(", ", table.Value.Select(c => "`" + c.Key + "` " + SqlType(c.Value)))
						+ " PRIMARY KEY " + string.Join(", ", keys) + ")", null);
				}
				else
				{
					var existing = new HashSet<string>(TableColumns(tx.Db, table.Key).Select(c => c.Name));
					foreach (var c in table.Value.Where(c => !existing.Contains(c.Key)))
						Run(tx, "ALTER TABLE `" + table.Key + "` ADD `" + c.Key + "` " + SqlType(c.Value), null);
				}
			}
			foreach (string table in newTables.Where(t => !added.ContainsKey(t)))
				throw new InstallerException("The transform adds table " + table + " without columns.");
		}

		/// <summary>SQL for a _Columns type: bits 0x0C00 give long (0), short (0x400), object (0x800) or string (0xC00), the low byte the width.</summary>
		private static string SqlType(int type)
		{
			int width = type & 0xff, category = type & 0x0C00;
			string sql = category == 0x0800 ? "OBJECT" : category == 0x0C00 ? (width == 0 ? "LONGCHAR" : "CHAR(" + width + ")") : category == 0x0400 ? "SHORT" : "LONG";
			if ((type & TypeNullable) == 0) sql += " NOT NULL";
			if ((type & TypePersistent) == 0) sql += " TEMPORARY";
			else if ((type & TypeLocalizable) != 0) sql += " LOCALIZABLE";
			return sql;
		}

		/// <summary>Columns of a table in order, with their types (libmsi type strings) and primary keys.</summary>
		internal static List<Column> TableColumns(GObjectHandle db, string table)
		{
			if (!TableExists(db, table)) throw new InstallerException("The transform changes table " + table + ", which the database does not have.");
			string[] names, types;
			string sql = "SELECT * FROM `" + table + "`";
			using (GObjectHandle query = Native.Query(db, sql))
			{
				Native.Execute(query, null, sql);
				Native.ColumnInfo(query, out names, out types);
			}
			var keys = new HashSet<string>();
			IntPtr error;
			using (var rec = GObjectHandle.Wrap(libmsi_database_get_primary_keys(db.Ptr, Encoding.UTF8.GetBytes(table + "\0"), out error)))
			{
				if (error != IntPtr.Zero) g_error_free(error);
				for (int i = 1; rec != null && i <= Native.FieldCount(rec); i++) keys.Add(Native.GetString(rec, i));
			}
			var columns = new List<Column>();
			for (int i = 0; i < names.Length; i++)
			{
				char kind = char.ToLowerInvariant(types[i][0]);
				int width;
				int.TryParse(types[i].Substring(1), out width);
				columns.Add(new Column
				{
					Name = names[i], Type = types[i], IsKey = keys.Contains(names[i]), IsBinary = kind == 'v',
					IsString = kind == 's' || kind == 'l' || kind == 'g' || kind == 'v', Width = width == 2 ? 2 : 4,
				});
			}
			return columns;
		}

		/// <summary>Inserts, updates or deletes the rows of one table as the transform's masks say.</summary>
		private static void ApplyRows(Context tx, string table, byte[] data)
		{
			List<Column> columns = TableColumns(tx.Db, table);
			string where = " WHERE " + string.Join(" AND ", columns.Where(c => c.IsKey).Select(c => "`" + c.Name + "` = ?"));
			string tempDir = null;
			try
			{
				foreach (var row in ReadRows(tx, data, columns))
				{
					object[] keys = columns.Select((c, i) => c.IsKey ? row.Value[i] : Absent).Where(v => v != Absent).ToArray();
					string label = table + " row " + string.Join(".", keys);
					bool exists = Count(tx.Db, "SELECT * FROM `" + table + "`" + where, keys) > 0;
					if (row.Key == 0)
					{
						if (exists) Run(tx, "DELETE FROM `" + table + "`" + where, keys);
						else tx.Fail(TransformErrors.DelMissingRow, label + " to delete does not exist");
						continue;
					}
					var names = new List<string>();
					var values = new List<object>();
					var files = new List<string>();
					for (int i = 0; i < columns.Count; i++)
					{
						if (row.Value[i] == Absent || (exists && columns[i].IsKey)) continue;
						names.Add("`" + columns[i].Name + "`");
						values.Add(row.Value[i]);
						files.Add(null);
						if (columns[i].IsBinary)
						{
							// Binary data travels as a stream named Table.Key1.Key2 in the transform storage.
							byte[] bytes;
							if (tx.Streams.TryGetValue(table + "." + string.Join(".", keys), out bytes))
							{
								if (tempDir == null) Directory.CreateDirectory(tempDir = Path.Combine(Path.GetTempPath(), "mst-" + Guid.NewGuid().ToString("N")));
								files[files.Count - 1] = Path.Combine(tempDir, files.Count.ToString());
								File.WriteAllBytes(files[files.Count - 1], bytes);
							}
						}
					}
					if (!exists)
					{
						if ((row.Key & 1) == 0) tx.Fail(TransformErrors.UpdateMissingRow, label + " to update does not exist");
						else Run(tx, "INSERT INTO `" + table + "` (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", names.Select(n => "?")) + ")", values, files);
						continue;
					}
					if ((row.Key & 1) != 0) tx.Fail(TransformErrors.AddExistingRow, label + " to add already exists");
					if (names.Count == 0) continue;
					values.AddRange(keys);
					files.AddRange(keys.Select(k => (string)null));
					Run(tx, "UPDATE `" + table + "` SET " + string.Join(", ", names.Select(n => n + " = ?")) + where, values, files);
				}
			}
			finally
			{
				if (tempDir != null) Directory.Delete(tempDir, true);
			}
		}
	}
}
