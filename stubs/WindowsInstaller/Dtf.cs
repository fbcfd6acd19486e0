// Stand-in for WiX DTF Microsoft.Deployment.WindowsInstaller (Database, View, Record, SummaryInfo, the transform
// enums, InstallerException), working on MSI files through libmsi (see Libmsi.cs, Transform.cs). libmsi cannot
// generate transforms or write their summary information; those members throw NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LibmsiInterop;

namespace Microsoft.Deployment.WindowsInstaller
{
	public enum DatabaseOpenMode
	{
		ReadOnly = 0,
		Transact = 1,
		Direct = 2,
		Create = 3,
		CreateDirect = 4,
	}

	[Flags]
	public enum TransformErrors
	{
		None = 0,
		AddExistingRow = 0x1,
		DelMissingRow = 0x2,
		AddExistingTable = 0x4,
		DelMissingTable = 0x8,
		UpdateMissingRow = 0x10,
		ChangeCodePage = 0x20,
		ViewTransform = 0x100,
	}

	[Flags]
	public enum TransformValidations
	{
		None = 0,
		Language = 0x1,
		Product = 0x2,
		Platform = 0x4,
		MajorVersion = 0x8,
		MinorVersion = 0x10,
		UpdateVersion = 0x20,
		NewLessBaseVersion = 0x40,
		NewLessEqualBaseVersion = 0x80,
		NewEqualBaseVersion = 0x100,
		NewGreaterEqualBaseVersion = 0x200,
		NewGreaterBaseVersion = 0x400,
		UpgradeCode = 0x800,
	}

	[Serializable]
	public class InstallerException : Exception
	{
		public InstallerException() { }
		public InstallerException(string message) : base(message) { }
		public InstallerException(string message, Exception innerException) : base(message, innerException) { }
		protected InstallerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}

	/// <summary>An open MSI database. Changes in Transact/Direct mode reach the file only through Commit.</summary>
	public class Database : IDisposable
	{
		internal GObjectHandle Handle;
		private readonly List<string> deleteOnClose = new List<string>();
		private SummaryInfo summaryInfo;

		public Database(string filePath) : this(filePath, DatabaseOpenMode.ReadOnly)
		{
		}

		public Database(string filePath, DatabaseOpenMode mode)
		{
			FilePath = filePath;
			OpenMode = mode;
			Handle = Native.OpenDatabase(filePath, Native.FlagsFor((int)mode), null);
		}

		/// <summary>A second reference to the same open database (used by QDatabase).</summary>
		internal Database(Database database)
		{
			FilePath = database.FilePath;
			OpenMode = database.OpenMode;
			Handle = database.CheckedHandle.AddRef();
		}

		public string FilePath { get; private set; }
		public DatabaseOpenMode OpenMode { get; private set; }
		public bool IsReadOnly { get { return OpenMode == DatabaseOpenMode.ReadOnly; } }
		public bool IsClosed { get { return Handle == null || Handle.IsClosed; } }

		internal GObjectHandle CheckedHandle
		{
			get
			{
				if (IsClosed) throw new InvalidOperationException("The database is closed.");
				return Handle;
			}
		}

		public SummaryInfo SummaryInfo
		{
			get
			{
				if (summaryInfo == null || summaryInfo.IsClosed) summaryInfo = new SummaryInfo(this, !IsReadOnly);
				return summaryInfo;
			}
		}

		/// <summary>Opens a view; args are formatted into the SQL text (String.Format), not bound as parameters.</summary>
		public View OpenView(string sqlFormat, params object[] args)
		{
			string sql = args == null || args.Length == 0 ? sqlFormat : string.Format(CultureInfo.InvariantCulture, sqlFormat, args);
			return new View(this, sql);
		}

		/// <summary>Runs a statement; the values bind to the ? markers in order.</summary>
		public void Execute(string sql, params object[] executeParams)
		{
			using (var rec = executeParams == null || executeParams.Length == 0 ? null : new Record(executeParams))
			{
				Execute(sql, rec);
			}
		}

		public void Execute(string sql, Record executeParams)
		{
			using (View view = OpenView(sql))
			{
				view.Execute(executeParams);
			}
		}

		/// <summary>All fields of all rows, row by row, as strings, ints or nulls.</summary>
		public IList ExecuteQuery(string sql, params object[] executeParams)
		{
			var result = new ArrayList();
			using (View view = OpenView(sql))
			{
				using (var rec = executeParams == null || executeParams.Length == 0 ? null : new Record(executeParams))
				{
					view.Execute(rec);
				}
				Record row;
				while ((row = view.Fetch()) != null)
				{
					using (row)
					{
						for (int i = 1; i <= row.FieldCount; i++) result.Add(row[i]);
					}
				}
			}
			return result;
		}

		public IList<string> ExecuteStringQuery(string sql, params object[] executeParams)
		{
			var result = new List<string>();
			foreach (object value in ExecuteQuery(sql, executeParams)) result.Add(value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
			return result;
		}

		public object ExecuteScalar(string sql, params object[] executeParams)
		{
			IList values = ExecuteQuery(sql, executeParams);
			return values.Count > 0 ? values[0] : null;
		}

		public void Commit()
		{
			Native.Commit(CheckedHandle);
		}

		/// <summary>Applies a transform, suppressing the error conditions its own summary information names.</summary>
		public void ApplyTransform(string transformFile)
		{
			TransformErrors errors;
			using (var si = new SummaryInfo(transformFile, false))
			{
				errors = (TransformErrors)(si.CharacterCount & 0xffff);
			}
			ApplyTransform(transformFile, errors);
		}

		/// <summary>
		/// Applies a transform (see Transform.cs); error conditions not suppressed throw InstallerException. With
		/// ViewTransform, as in Windows Installer, this database's data stays unchanged: the transform is applied to
		/// a separate read-only copy of the file instead (no _TransformView table is made), so one that does not apply
		/// still throws.
		/// </summary>
		public void ApplyTransform(string transformFile, TransformErrors errorConditionsToSuppress)
		{
			if (!File.Exists(transformFile)) throw new FileNotFoundException("Transform file not found.", transformFile);
			if ((errorConditionsToSuppress & TransformErrors.ViewTransform) != 0)
			{
				using (var copy = Native.OpenDatabase(FilePath, Native.FlagReadOnly, null))
				{
					TransformApplier.Apply(copy, transformFile, errorConditionsToSuppress);
				}
				return;
			}
			TransformApplier.Apply(CheckedHandle, transformFile, errorConditionsToSuppress);
		}

		public bool IsTransformValid(string transformFile)
		{
			using (var si = new SummaryInfo(transformFile, false))
			{
				return IsTransformValid(si);
			}
		}

		/// <summary>
		/// Checks this database against the validations the transform asks for (high word of CharacterCount):
		/// Template holds "platform;language" and RevisionNumber "{base product code}base version;{new code}new
		/// version;{upgrade code}" of the transform.
		/// </summary>
		public bool IsTransformValid(SummaryInfo transformSummaryInfo)
		{
			var checks = (TransformValidations)((transformSummaryInfo.CharacterCount >> 16) & 0xffff);
			string[] template = (transformSummaryInfo.Template ?? string.Empty).Split(';');
			string[] revision = (transformSummaryInfo.RevisionNumber ?? string.Empty).Split(';');
			string baseCode = revision[0].Length >= 38 ? revision[0].Substring(0, 38) : revision[0];
			string baseVersion = revision[0].Length >= 38 ? revision[0].Substring(38) : string.Empty;

			if ((checks & TransformValidations.Language) != 0 && template.Length > 1 && template[1].Length > 0)
			{
				if (Array.IndexOf(template[1].Split(','), PropertyValue("ProductLanguage") ?? string.Empty) < 0) return false;
			}
			if ((checks & TransformValidations.Platform) != 0 && template[0].Length > 0)
			{
				string platform = (SummaryInfo.Template ?? string.Empty).Split(';')[0];
				if (!string.Equals(platform, template[0], StringComparison.OrdinalIgnoreCase)) return false;
			}
			if ((checks & TransformValidations.Product) != 0
				&& !string.Equals(PropertyValue("ProductCode"), baseCode, StringComparison.OrdinalIgnoreCase)) return false;
			if ((checks & TransformValidations.UpgradeCode) != 0
				&& !string.Equals(PropertyValue("UpgradeCode") ?? string.Empty, revision.Length > 2 ? revision[2] : string.Empty, StringComparison.OrdinalIgnoreCase)) return false;

			const TransformValidations parts = TransformValidations.MajorVersion | TransformValidations.MinorVersion | TransformValidations.UpdateVersion;
			const TransformValidations relations = TransformValidations.NewLessBaseVersion | TransformValidations.NewLessEqualBaseVersion
				| TransformValidations.NewEqualBaseVersion | TransformValidations.NewGreaterEqualBaseVersion | TransformValidations.NewGreaterBaseVersion;
			if ((checks & (parts | relations)) != 0)
			{
				int fields = (checks & TransformValidations.MajorVersion) != 0 ? 1 : (checks & TransformValidations.MinorVersion) != 0 ? 2 : 3;
				int c = CompareVersions(PropertyValue("ProductVersion"), baseVersion, fields);
				TransformValidations relation = checks & relations;
				if (relation == 0 || (relation & TransformValidations.NewEqualBaseVersion) != 0) return c == 0;
				if ((relation & TransformValidations.NewLessBaseVersion) != 0) return c < 0;
				if ((relation & TransformValidations.NewLessEqualBaseVersion) != 0) return c <= 0;
				if ((relation & TransformValidations.NewGreaterEqualBaseVersion) != 0) return c >= 0;
				return c > 0;
			}
			return true;
		}

		private static int CompareVersions(string a, string b, int fields)
		{
			string[] x = (a ?? string.Empty).Split('.'), y = (b ?? string.Empty).Split('.');
			for (int i = 0; i < fields; i++)
			{
				int p, q;
				int.TryParse(i < x.Length ? x[i] : "0", out p);
				int.TryParse(i < y.Length ? y[i] : "0", out q);
				if (p != q) return p.CompareTo(q);
			}
			return 0;
		}

		/// <summary>A value of the Property table, or null when the row is missing.</summary>
		internal string PropertyValue(string property)
		{
			using (View view = OpenView("SELECT `Value` FROM `Property` WHERE `Property` = ?"))
			{
				using (var rec = new Record(property))
				{
					view.Execute(rec);
				}
				using (Record row = view.Fetch())
				{
					return row == null ? null : row.GetString(1);
				}
			}
		}

		public bool GenerateTransform(Database referenceDatabase, string transformFile)
		{
			throw new NotSupportedException("Generating a transform is not supported by libmsi.");
		}

		public void CreateTransformSummaryInfo(Database referenceDatabase, string transformFile, TransformErrors errors, TransformValidations validations)
		{
			throw new NotSupportedException("Writing transform summary information is not supported by libmsi (it cannot generate transforms).");
		}

		/// <summary>The file or directory is deleted (directories recursively) when the database is closed.</summary>
		public void DeleteOnClose(string path)
		{
			if (!string.IsNullOrEmpty(path) && !deleteOnClose.Contains(path)) deleteOnClose.Add(path);
		}

		public void Close()
		{
			Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (summaryInfo != null) summaryInfo.Close();
			summaryInfo = null;
			if (Handle != null) Handle.Dispose();
			foreach (string path in deleteOnClose)
			{
				try
				{
					if (Directory.Exists(path)) Directory.Delete(path, true);
					else if (File.Exists(path)) File.Delete(path);
				}
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }
			}
			deleteOnClose.Clear();
		}
	}

	public class ColumnInfo
	{
		internal ColumnInfo(string name, string definition)
		{
			Name = name;
			ColumnDefinitionString = definition;
			char kind = definition.Length > 0 ? char.ToLowerInvariant(definition[0]) : 's';
			int size;
			int.TryParse(definition.Length > 1 ? definition.Substring(1) : "0", out size);
			Size = size;
			IsRequired = definition.Length > 0 && char.IsLower(definition[0]);
			IsTemporary = kind == 'g' || kind == 'j';
			IsLocalizable = kind == 'l';
			Type = kind == 'v' ? typeof(Stream) : kind == 'i' || kind == 'j' ? (size == 2 ? typeof(short) : typeof(int)) : typeof(string);
		}

		public string Name { get; private set; }
		public Type Type { get; private set; }
		public int Size { get; private set; }
		public bool IsRequired { get; private set; }
		public bool IsTemporary { get; private set; }
		public bool IsLocalizable { get; private set; }
		/// <summary>The type as libmsi and .idt files write it: s72, L0, i2, I4, v0, ...</summary>
		public string ColumnDefinitionString { get; private set; }
	}

	public class View : IDisposable, IEnumerable<Record>
	{
		private GObjectHandle query;
		private IList<ColumnInfo> columns;

		internal View(Database database, string sql)
		{
			Database = database;
			QueryString = sql;
			query = Native.Query(database.CheckedHandle, sql);
		}

		public Database Database { get; private set; }
		public string QueryString { get; private set; }

		/// <summary>Columns of the result; known once the view is executed.</summary>
		public IList<ColumnInfo> Columns
		{
			get
			{
				if (columns == null)
				{
					string[] names, types;
					Native.ColumnInfo(Checked, out names, out types);
					var list = new List<ColumnInfo>();
					for (int i = 0; i < names.Length; i++) list.Add(new ColumnInfo(names[i], i < types.Length ? types[i] : "s0"));
					columns = list.AsReadOnly();
				}
				return columns;
			}
		}

		private GObjectHandle Checked
		{
			get
			{
				if (query == null || query.IsClosed) throw new InvalidOperationException("The view is closed.");
				return query;
			}
		}

		public void Execute()
		{
			Execute((Record)null);
		}

		public void Execute(Record executeParams)
		{
			Native.Execute(Checked, executeParams == null ? null : executeParams.Handle, QueryString);
		}

		public Record Fetch()
		{
			GObjectHandle rec = Native.Fetch(Checked, QueryString);
			return rec == null ? null : new Record(rec, Columns);
		}

		public void Close()
		{
			Dispose();
		}

		public void Dispose()
		{
			if (query != null && !query.IsClosed)
			{
				Native.CloseQuery(query);
				query.Dispose();
			}
		}

		/// <summary>The remaining rows of an executed view.</summary>
		public IEnumerator<Record> GetEnumerator()
		{
			Record rec;
			while ((rec = Fetch()) != null) yield return rec;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>A record; fields are numbered from 1 (field 0 holds a format string in Windows Installer).</summary>
	public class Record : IDisposable
	{
		internal GObjectHandle Handle;
		private readonly IList<ColumnInfo> columns;

		public Record(int fieldCount)
		{
			Handle = Native.NewRecord(fieldCount);
		}

		public Record(params object[] fields)
		{
			Handle = Native.ParameterRecord(fields) ?? Native.NewRecord(0);
		}

		internal Record(GObjectHandle handle, IList<ColumnInfo> columns)
		{
			Handle = handle;
			this.columns = columns;
		}

		private GObjectHandle Checked
		{
			get
			{
				if (Handle == null || Handle.IsClosed) throw new InvalidOperationException("The record is closed.");
				return Handle;
			}
		}

		public int FieldCount { get { return Native.FieldCount(Checked); } }

		/// <summary>Null for a null field, an int for integer columns (short ones too), otherwise the string.</summary>
		public object this[int field]
		{
			get
			{
				CheckField(field);
				if (Native.IsNull(Checked, field)) return null;
				if (columns != null && field >= 1 && field <= columns.Count && (columns[field - 1].Type == typeof(int) || columns[field - 1].Type == typeof(short)))
					return Native.GetInt(Checked, field);
				return Native.GetString(Checked, field);
			}
			set
			{
				CheckField(field);
				if (value == null) Native.SetString(Checked, field, null);
				else if (value is int || value is short || value is byte || value is ushort || value is sbyte || value is Enum) Native.SetInt(Checked, field, Convert.ToInt32(value));
				else Native.SetString(Checked, field, Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		public bool IsNull(int field)
		{
			CheckField(field);
			return Native.IsNull(Checked, field);
		}

		/// <summary>The field as text (integers in decimal); empty for a null field.</summary>
		public string GetString(int field)
		{
			CheckField(field);
			return Native.IsNull(Checked, field) ? string.Empty : Native.GetString(Checked, field) ?? string.Empty;
		}

		/// <summary>The field as an integer; 0 for a null field.</summary>
		public int GetInteger(int field)
		{
			CheckField(field);
			int value = Native.GetInt(Checked, field);
			return value == Native.NullInteger ? 0 : value;
		}

		public void SetString(int field, string value)
		{
			CheckField(field);
			Native.SetString(Checked, field, value);
		}

		public void SetInteger(int field, int value)
		{
			CheckField(field);
			Native.SetInt(Checked, field, value);
		}

		private void CheckField(int field)
		{
			if (field < 0 || field > FieldCount) throw new ArgumentOutOfRangeException("field", field, "No such field in the record.");
		}

		public void Close()
		{
			Dispose();
		}

		public void Dispose()
		{
			if (Handle != null) Handle.Dispose();
		}
	}

	/// <summary>Summary information stream of a database, transform (.mst) or patch (.msp).</summary>
	public class SummaryInfo : IDisposable
	{
		private GObjectHandle database;
		private GObjectHandle info;
		private readonly bool ownsDatabase;

		public SummaryInfo(string storageFile, bool enableWrite)
		{
			if (!File.Exists(storageFile)) throw new FileNotFoundException("File not found.", storageFile);
			ownsDatabase = true;
			database = OpenStorage(storageFile, enableWrite);
			info = Native.SummaryInfo(database, enableWrite ? 20u : 0u);
		}

		internal SummaryInfo(Database db, bool enableWrite)
		{
			database = db.CheckedHandle;
			info = Native.SummaryInfo(database, enableWrite ? 20u : 0u);
		}

		/// <summary>Opens a package, or failing that the same file as a patch (.msp), whose storage libmsi opens only so.</summary>
		private static GObjectHandle OpenStorage(string file, bool enableWrite)
		{
			uint flags = enableWrite ? Native.FlagTransact : Native.FlagReadOnly;
			try
			{
				return Native.OpenDatabase(file, flags, null);
			}
			catch (InstallerException)
			{
				return Native.OpenDatabase(file, flags | Native.FlagPatch, null);
			}
		}

		internal bool IsClosed { get { return info == null || info.IsClosed; } }

		private GObjectHandle Checked
		{
			get
			{
				if (IsClosed) throw new InvalidOperationException("The summary information is closed.");
				return info;
			}
		}

		private string GetString(int pid)
		{
			object value = Native.GetSummaryProperty(Checked, pid);
			return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private int GetInt(int pid)
		{
			object value = Native.GetSummaryProperty(Checked, pid);
			return value is int ? (int)value : 0;
		}

		public string Title { get { return GetString(Native.PidTitle); } set { Native.SetSummaryProperty(Checked, Native.PidTitle, value); } }
		public string Subject { get { return GetString(Native.PidSubject); } set { Native.SetSummaryProperty(Checked, Native.PidSubject, value); } }
		public string Author { get { return GetString(Native.PidAuthor); } set { Native.SetSummaryProperty(Checked, Native.PidAuthor, value); } }
		public string Keywords { get { return GetString(Native.PidKeywords); } set { Native.SetSummaryProperty(Checked, Native.PidKeywords, value); } }
		public string Comments { get { return GetString(Native.PidComments); } set { Native.SetSummaryProperty(Checked, Native.PidComments, value); } }
		public string Template { get { return GetString(Native.PidTemplate); } set { Native.SetSummaryProperty(Checked, Native.PidTemplate, value); } }
		public string LastSavedBy { get { return GetString(Native.PidLastAuthor); } set { Native.SetSummaryProperty(Checked, Native.PidLastAuthor, value); } }
		public string RevisionNumber { get { return GetString(Native.PidRevision); } set { Native.SetSummaryProperty(Checked, Native.PidRevision, value); } }
		public string CreatingApp { get { return GetString(Native.PidAppName); } set { Native.SetSummaryProperty(Checked, Native.PidAppName, value); } }
		public int CodePage { get { return GetInt(Native.PidCodePage); } set { Native.SetSummaryProperty(Checked, Native.PidCodePage, value); } }
		public int PageCount { get { return GetInt(Native.PidPageCount); } set { Native.SetSummaryProperty(Checked, Native.PidPageCount, value); } }
		public int WordCount { get { return GetInt(Native.PidWordCount); } set { Native.SetSummaryProperty(Checked, Native.PidWordCount, value); } }
		public int CharacterCount { get { return GetInt(Native.PidCharCount); } set { Native.SetSummaryProperty(Checked, Native.PidCharCount, value); } }
		public int Security { get { return GetInt(Native.PidSecurity); } set { Native.SetSummaryProperty(Checked, Native.PidSecurity, value); } }

		/// <summary>Writes the changed properties into the file (the owning database is committed too).</summary>
		public void Persist()
		{
			Native.PersistSummary(Checked);
			if (ownsDatabase) Native.Commit(database);
		}

		public void Close()
		{
			Dispose();
		}

		public void Dispose()
		{
			if (info != null) info.Dispose();
			if (ownsDatabase && database != null) database.Dispose();
		}
	}
}
