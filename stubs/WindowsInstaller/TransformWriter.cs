// Stand-in for Windows Installer's transform generation (MsiDatabaseGenerateTransform, MsiCreateTransformSummaryInfo),
// used by the DTF stand-in's Database.GenerateTransform and CreateTransformSummaryInfo, which libmsi doesn't have:
// both databases are read through libmsi and their differences written with libgsf as the .mst storage that
// Transform.cs reads (string pool, _Tables and _Columns for added tables and columns, one stream of masked rows
// per changed table, binary data as Table.Key streams, and the summary information stream).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;
using Column = LibmsiInterop.TransformApplier.Column;

namespace LibmsiInterop
{
	internal static class TransformWriter
	{
		private const string Gsf = "libgsf-1.so.114";
		private static readonly byte[] SummaryFormat = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9").ToByteArray();

		[DllImport(Gsf)] private static extern IntPtr gsf_output_stdio_new(byte[] filename, out IntPtr error);
		[DllImport(Gsf)] private static extern IntPtr gsf_outfile_msole_new(IntPtr sink);
		[DllImport(Gsf)] private static extern bool gsf_outfile_msole_set_class_id(IntPtr outfile, byte[] clsid);
		[DllImport(Gsf)] private static extern IntPtr gsf_outfile_new_child(IntPtr outfile, byte[] name, bool isDirectory);
		[DllImport(Gsf)] private static extern bool gsf_output_write(IntPtr output, UIntPtr count, byte[] data);
		[DllImport(Gsf)] private static extern bool gsf_output_close(IntPtr output);
		[DllImport("libglib-2.0.so.0")] private static extern void g_error_free(IntPtr error);
		[DllImport("libgio-2.0.so.0")] private static extern IntPtr g_input_stream_read(IntPtr stream, byte[] buffer, UIntPtr count, IntPtr cancellable, out IntPtr error);
		[DllImport("libmsi.so.0")] private static extern IntPtr libmsi_record_get_stream(IntPtr rec, uint field);

		/// <summary>A table's columns and its rows by primary key.</summary>
		private sealed class Table
		{
			public List<Column> Columns;
			public Dictionary<string, object[]> Rows = new Dictionary<string, object[]>();
		}

		/// <summary>The strings of the transform, with their use counts, as the string pool numbers them (from 1).</summary>
		private sealed class StringPool
		{
			public readonly List<string> Strings = new List<string>();
			public readonly List<int> Uses = new List<int>();
			private readonly Dictionary<string, int> ids = new Dictionary<string, int>(StringComparer.Ordinal);

			public int Id(string value)
			{
				if (value == null) return 0;
				int id;
				if (!ids.TryGetValue(value, out id))
				{
					Strings.Add(value);
					Uses.Add(0);
					ids[value] = id = Strings.Count;
				}
				Uses[id - 1]++;
				return id;
			}
		}

		/// <summary>Writes the changes that turn the reference into db; false, and no file, when there are none.</summary>
		internal static bool Generate(GObjectHandle db, GObjectHandle reference, string referenceFile, string transformFile)
		{
			var pool = new StringPool();
			var tables = new List<KeyValuePair<int, object[]>>();
			var columns = new List<KeyValuePair<int, object[]>>();
			var streams = new Dictionary<string, KeyValuePair<List<Column>, List<KeyValuePair<int, object[]>>>>();
			var binaries = new Dictionary<string, byte[]>();
			var newTables = TableNames(db);
			var oldTables = TableNames(reference);

			foreach (string name in oldTables.Except(newTables))
				tables.Add(new KeyValuePair<int, object[]>(0, new object[] { name }));
			foreach (string name in newTables)
			{
				Table table = Read(db, name), old = oldTables.Contains(name) ? Read(reference, name) : new Table { Columns = new List<Column>() };
				if (old.Columns.Count == 0)
					tables.Add(new KeyValuePair<int, object[]>(0x101, new object[] { name }));
				if (table.Columns.Take(old.Columns.Count).Select(c => c.Name + c.Type).SequenceEqual(old.Columns.Select(c => c.Name + c.Type)) == false)
					throw new NotSupportedException("Table " + name + " changes columns of the reference; a transform can only add columns at the end.");
				for (int i = old.Columns.Count; i < table.Columns.Count; i++)
					columns.Add(new KeyValuePair<int, object[]>(0x401, new object[] { name, i + 1, table.Columns[i].Name, TypeOf(table.Columns[i]) }));

				var rows = new List<KeyValuePair<int, object[]>>();
				foreach (var row in table.Rows)
				{
					object[] was;
					int mask = (table.Columns.Count << 8) | 1;
					if (old.Rows.TryGetValue(row.Key, out was))
					{
						mask = 0;
						for (int i = 0; i < table.Columns.Count; i++)
						{
							if (table.Columns[i].IsKey || Same(row.Value[i], i < was.Length ? was[i] : null)) continue;
							if (i >= 16) throw new NotSupportedException("Table " + name + " changes column " + (i + 1) + "; a transform marks changes of the first 16 columns only.");
							mask |= 1 << i;
						}
						if (mask == 0) continue;
					}
					rows.Add(new KeyValuePair<int, object[]>(mask, row.Value));
					for (int i = 0; i < table.Columns.Count; i++)
						if (table.Columns[i].IsBinary && row.Value[i] != null && ((mask & 1) != 0 || (mask & (1 << i)) != 0))
							binaries[name + "." + row.Key.Replace("\0", ".")] = (byte[])row.Value[i];
				}
				foreach (var row in old.Rows.Where(r => !table.Rows.ContainsKey(r.Key)))
					rows.Add(new KeyValuePair<int, object[]>(0, row.Value));
				if (rows.Any()) streams[name] = new KeyValuePair<List<Column>, List<KeyValuePair<int, object[]>>>(table.Columns, rows);
			}

			if (!tables.Any() && !columns.Any() && !streams.Any())
				return false;

			var tableColumns = new[] { new Column { Name = "Name", IsString = true, IsKey = true } };
			var columnsColumns = new[]
			{
				new Column { Name = "Table", IsString = true, IsKey = true }, new Column { Name = "Number", Width = 2, IsKey = true },
				new Column { Name = "Name", IsString = true }, new Column { Name = "Type", Width = 2 },
			};
			int codepage = Codepage(referenceFile);
			var output = new Dictionary<string, byte[]>();
			bool longRefs = false;
			// Row data refers to the pool, so the rows are laid out twice: once to fill it, then with its final width.
			for (int pass = 0; pass < 2; pass++)
			{
				if (tables.Any()) output["\u4840_Tables"] = Rows(tables, tableColumns, pool, longRefs);
				if (columns.Any()) output["\u4840_Columns"] = Rows(columns, columnsColumns, pool, longRefs);
				foreach (var stream in streams)
					output["\u4840" + stream.Key] = Rows(stream.Value.Value, stream.Value.Key, pool, longRefs);
				if (pass == 0)
				{
					longRefs = pool.Strings.Count >= 0xffff;
					for (int i = 0; i < pool.Uses.Count; i++) pool.Uses[i] = 0;
				}
			}
			foreach (var binary in binaries) output[binary.Key] = binary.Value;
			WritePool(output, pool, codepage, longRefs);
			WriteStorage(transformFile, output);
			return true;
		}

		/// <summary>Adds the summary information stream a transform carries (see Database.IsTransformValid for its fields).</summary>
		internal static void WriteSummary(Database db, Database reference, string transformFile, TransformErrors errors, TransformValidations validations)
		{
			var properties = new List<KeyValuePair<int, object>>
			{
				new KeyValuePair<int, object>(Native.PidCodePage, (short)1252),
				new KeyValuePair<int, object>(Native.PidTitle, "Transform"),
				new KeyValuePair<int, object>(Native.PidSubject, db.SummaryInfo.Subject),
				new KeyValuePair<int, object>(Native.PidAuthor, db.SummaryInfo.Author),
				new KeyValuePair<int, object>(Native.PidTemplate, reference.SummaryInfo.Template),
				new KeyValuePair<int, object>(Native.PidLastAuthor, db.SummaryInfo.Template),
				new KeyValuePair<int, object>(Native.PidRevision, string.Format("{0}{1};{2}{3};{4}", reference.PropertyValue("ProductCode"),
					reference.PropertyValue("ProductVersion"), db.PropertyValue("ProductCode"), db.PropertyValue("ProductVersion"), reference.PropertyValue("UpgradeCode"))),
				new KeyValuePair<int, object>(Native.PidPageCount, Math.Max(db.SummaryInfo.PageCount, reference.SummaryInfo.PageCount)),
				new KeyValuePair<int, object>(Native.PidCharCount, ((int)validations << 16) | ((int)errors & 0xffff)),
			};

			var section = new MemoryStream();
			var values = new MemoryStream();
			var w = new BinaryWriter(values);
			var offsets = new List<int>();
			int header = 8 + properties.Count * 8;
			foreach (var property in properties)
			{
				offsets.Add(header + (int)values.Length);
				if (property.Value is short)
				{
					w.Write(2); w.Write((short)property.Value); w.Write((short)0);
				}
				else if (property.Value is int)
				{
					w.Write(3); w.Write((int)property.Value);
				}
				else
				{
					byte[] text = Encoding.GetEncoding(1252).GetBytes((string)property.Value + "\0");
					w.Write(30); w.Write(text.Length); w.Write(text);
					w.Write(new byte[(4 - text.Length % 4) % 4]);
				}
			}
			var s = new BinaryWriter(section);
			s.Write(header + (int)values.Length); s.Write(properties.Count);
			for (int i = 0; i < properties.Count; i++) { s.Write(properties[i].Key); s.Write(offsets[i]); }
			s.Write(values.ToArray());

			var stream = new BinaryWriter(new MemoryStream());
			stream.Write((ushort)0xfffe); stream.Write((ushort)0); stream.Write(0x00020006); stream.Write(new byte[16]);
			stream.Write(1); stream.Write(SummaryFormat); stream.Write(48); stream.Write(section.ToArray());

			var streams = TransformApplier.ReadStorage(transformFile);
			streams["\u0005SummaryInformation"] = ((MemoryStream)stream.BaseStream).ToArray();
			WriteStorage(transformFile, streams);
		}

		private static HashSet<string> TableNames(GObjectHandle db)
		{
			var names = new HashSet<string>(StringComparer.Ordinal);
			const string sql = "SELECT `Name` FROM `_Tables`";
			using (GObjectHandle query = Native.Query(db, sql))
			{
				Native.Execute(query, null, sql);
				GObjectHandle row;
				while ((row = Native.Fetch(query, sql)) != null)
					using (row) names.Add(Native.GetString(row, 1));
			}
			return names;
		}

		private static Table Read(GObjectHandle db, string name)
		{
			var table = new Table { Columns = TransformApplier.TableColumns(db, name) };
			string sql = "SELECT * FROM `" + name + "`";
			using (GObjectHandle query = Native.Query(db, sql))
			{
				Native.Execute(query, null, sql);
				GObjectHandle row;
				while ((row = Native.Fetch(query, sql)) != null)
				{
					using (row)
					{
						var values = new object[table.Columns.Count];
						for (int i = 0; i < values.Length; i++)
						{
							Column c = table.Columns[i];
							values[i] = c.IsBinary ? StreamOf(row, i + 1) : Native.IsNull(row, i + 1) ? null
								: c.IsString ? (object)Native.GetString(row, i + 1) : Native.GetInt(row, i + 1);
						}
						table.Rows[string.Join("\0", table.Columns.Select((c, i) => c.IsKey ? Convert.ToString(values[i]) : null).Where(k => k != null))] = values;
					}
				}
			}
			return table;
		}

		private static byte[] StreamOf(GObjectHandle row, int field)
		{
			IntPtr stream = libmsi_record_get_stream(row.Ptr, (uint)field);
			if (stream == IntPtr.Zero) return null;
			try
			{
				var data = new MemoryStream();
				var buffer = new byte[65536];
				for (; ; )
				{
					IntPtr error;
					long n = (long)g_input_stream_read(stream, buffer, (UIntPtr)buffer.Length, IntPtr.Zero, out error);
					if (error != IntPtr.Zero) { g_error_free(error); throw new InstallerException("Cannot read a stream of the database."); }
					if (n <= 0) break;
					data.Write(buffer, 0, (int)n);
				}
				return data.ToArray();
			}
			finally
			{
				Native.g_object_unref(stream);
			}
		}

		private static bool Same(object a, object b)
		{
			if (a is byte[] || b is byte[]) return a is byte[] && b is byte[] && ((byte[])a).SequenceEqual((byte[])b);
			return Equals(a, b);
		}

		/// <summary>The _Columns type of a column from its libmsi type ("s72", "I2", "L0", "v0", ...).</summary>
		private static int TypeOf(Column column)
		{
			char kind = char.ToLowerInvariant(column.Type[0]);
			int width;
			int.TryParse(column.Type.Substring(1), out width);
			int type = TransformApplier.TypePersistent | (kind == 'v' ? 0x800 : kind == 'i' ? (width == 2 ? 0x400 | 2 : 4) : 0xC00 | width);
			if (kind == 'l') type |= TransformApplier.TypeLocalizable;
			if (char.IsUpper(column.Type[0])) type |= TransformApplier.TypeNullable;
			if (column.IsKey) type |= TransformApplier.TypeKey;
			return type;
		}

		/// <summary>Rows as a transform stream: the mask, then the fields it names (all for an insert, keys and changes for an update).</summary>
		private static byte[] Rows(List<KeyValuePair<int, object[]>> rows, IList<Column> columns, StringPool pool, bool longRefs)
		{
			var data = new MemoryStream();
			foreach (var row in rows)
			{
				data.Write(BitConverter.GetBytes((ushort)row.Key), 0, 2);
				for (int i = 0; i < columns.Count; i++)
				{
					bool present = (row.Key & 1) != 0 ? i < (row.Key >> 8) : columns[i].IsKey || (i < 16 && (row.Key & (1 << i)) != 0);
					if (!present) continue;
					object value = i < row.Value.Length ? row.Value[i] : null;
					uint raw = columns[i].IsBinary ? (value == null ? 0u : 1u)
						: columns[i].IsString ? (uint)pool.Id((string)value)
						: value == null ? 0u : columns[i].Width == 2 ? (uint)((int)value + 0x8000) : (uint)(int)value ^ 0x80000000;
					int size = columns[i].IsBinary ? 2 : columns[i].IsString ? (longRefs ? 3 : 2) : columns[i].Width;
					for (int b = 0; b < size; b++) data.WriteByte((byte)(raw >> (8 * b)));
				}
			}
			return data.ToArray();
		}

		/// <summary>_StringPool: the code page (and the long-reference flag), then length and use count per string; _StringData the text.</summary>
		private static void WritePool(Dictionary<string, byte[]> output, StringPool pool, int codepage, bool longRefs)
		{
			Encoding encoding = Encoding.GetEncoding(codepage == 0 ? 1252 : codepage);
			var header = new BinaryWriter(new MemoryStream());
			var text = new MemoryStream();
			header.Write((ushort)(codepage & 0xffff));
			header.Write((ushort)(((codepage >> 16) & 0x7fff) | (longRefs ? 0x8000 : 0)));
			for (int i = 0; i < pool.Strings.Count; i++)
			{
				byte[] bytes = encoding.GetBytes(pool.Strings[i]);
				if (bytes.Length > 0xffff)
				{
					header.Write((ushort)0); header.Write((ushort)pool.Uses[i]); header.Write(bytes.Length);
				}
				else
				{
					header.Write((ushort)bytes.Length); header.Write((ushort)pool.Uses[i]);
				}
				text.Write(bytes, 0, bytes.Length);
			}
			output["\u4840_StringPool"] = ((MemoryStream)header.BaseStream).ToArray();
			output["\u4840_StringData"] = text.ToArray();
		}

		/// <summary>The code page of a database, from the head of its string pool.</summary>
		private static int Codepage(string databaseFile)
		{
			byte[] pool;
			var streams = TransformApplier.ReadStorage(databaseFile, name => name == "\u4840_StringPool");
			return streams.TryGetValue("\u4840_StringPool", out pool) && pool.Length >= 4
				? BitConverter.ToUInt16(pool, 0) | ((BitConverter.ToUInt16(pool, 2) & 0x7fff) << 16) : 0;
		}

		/// <summary>Writes the streams as a transform storage; names other than the summary stream's are encoded.</summary>
		internal static void WriteStorage(string file, Dictionary<string, byte[]> streams)
		{
			IntPtr error;
			IntPtr sink = gsf_output_stdio_new(Encoding.UTF8.GetBytes(file + "\0"), out error);
			if (error != IntPtr.Zero) g_error_free(error);
			if (sink == IntPtr.Zero) throw new InstallerException("Cannot write transform " + file + ".");
			IntPtr storage = gsf_outfile_msole_new(sink);
			Native.g_object_unref(sink);
			try
			{
				gsf_outfile_msole_set_class_id(storage, TransformApplier.TransformClsid);
				foreach (var stream in streams)
				{
					string name = stream.Key[0] < 0x20 ? stream.Key : stream.Key[0] == '\u4840' ? "\u4840" + EncodeName(stream.Key.Substring(1)) : EncodeName(stream.Key);
					IntPtr child = gsf_outfile_new_child(storage, Encoding.UTF8.GetBytes(name + "\0"), false);
					if (child == IntPtr.Zero) throw new InstallerException("Cannot add stream " + stream.Key + " to transform " + file + ".");
					try
					{
						if (stream.Value.Length > 0 && !gsf_output_write(child, (UIntPtr)stream.Value.Length, stream.Value))
							throw new InstallerException("Cannot write stream " + stream.Key + " of transform " + file + ".");
						gsf_output_close(child);
					}
					finally
					{
						Native.g_object_unref(child);
					}
				}
				if (!gsf_output_close(storage)) throw new InstallerException("Cannot write transform " + file + ".");
			}
			finally
			{
				Native.g_object_unref(storage);
			}
		}

		/// <summary>The reverse of TransformApplier.DecodeName: two name characters in one of 0x3800-0x47FF, a last one in 0x4800-0x483F.</summary>
		private static string EncodeName(string name)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				int first = TransformApplier.NameCharacters.IndexOf(name[i]);
				int second = i + 1 < name.Length ? TransformApplier.NameCharacters.IndexOf(name[i + 1]) : -1;
				if (first < 0) sb.Append(name[i]);
				else if (second < 0) sb.Append((char)(0x4800 + first));
				else
				{
					sb.Append((char)(0x3800 + first + (second << 6)));
					i++;
				}
			}
			return sb.ToString();
		}
	}
}
