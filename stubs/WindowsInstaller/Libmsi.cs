// Stand-in for the native Windows Installer engine (msi.dll) behind the WiX DTF and WindowsInstaller COM
// stand-ins in this folder: P/Invoke into Debian's libmsi (msitools) and GLib/GObject, which open, query, change
// and commit MSI databases and their summary information (transforms: see Transform.cs).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;

namespace LibmsiInterop
{
	/// <summary>One reference to a GObject (database, query, record, summary info); released with g_object_unref.</summary>
	internal sealed class GObjectHandle : SafeHandle
	{
		internal GObjectHandle(IntPtr p) : base(IntPtr.Zero, true) { SetHandle(p); }
		public override bool IsInvalid { get { return handle == IntPtr.Zero; } }
		protected override bool ReleaseHandle() { Native.g_object_unref(handle); return true; }
		internal IntPtr Ptr { get { if (IsClosed) throw new InvalidOperationException("The handle is closed."); return handle; } }
		internal GObjectHandle AddRef() { return new GObjectHandle(Native.g_object_ref(Ptr)); }
		internal static GObjectHandle Wrap(IntPtr p) { return p == IntPtr.Zero ? null : new GObjectHandle(p); }
	}

	internal static class Native
	{
		private const string Msi = "libmsi.so.0", GObject = "libgobject-2.0.so.0", GLib = "libglib-2.0.so.0";
		internal const uint FlagReadOnly = 1, FlagCreate = 2, FlagTransact = 4, FlagPatch = 8;
		internal const int NullInteger = unchecked((int)0x80000000);
		// LibmsiProperty ids (the same numbers as the summary information PIDs).
		internal const int PidCodePage = 1, PidTitle = 2, PidSubject = 3, PidAuthor = 4, PidKeywords = 5, PidComments = 6,
			PidTemplate = 7, PidLastAuthor = 8, PidRevision = 9, PidPageCount = 14, PidWordCount = 15, PidCharCount = 16,
			PidAppName = 18, PidSecurity = 19;
		private static readonly string[] ResultNames = { "SUCCESS", "ACCESS_DENIED", "INVALID_HANDLE", "NOT_ENOUGH_MEMORY",
			"INVALID_DATA", "OUTOFMEMORY", "INVALID_PARAMETER", "OPEN_FAILED", "CALL_NOT_IMPLEMENTED", "MORE_DATA", "NOT_FOUND",
			"CONTINUE", "UNKNOWN_PROPERTY", "BAD_QUERY_SYNTAX", "INVALID_FIELD", "FUNCTION_FAILED", "INVALID_TABLE",
			"DATATYPE_MISMATCH", "INVALID_DATATYPE" };

		[StructLayout(LayoutKind.Sequential)]
		private struct GError { public uint Domain; public int Code; public IntPtr Message; }

		[DllImport(GObject)] internal static extern void g_object_unref(IntPtr obj);
		[DllImport(GObject)] internal static extern IntPtr g_object_ref(IntPtr obj);
		[DllImport(GLib)] private static extern void g_free(IntPtr mem);
		[DllImport(GLib)] private static extern void g_error_free(IntPtr error);
		[DllImport(Msi)] private static extern uint libmsi_result_error_quark();

		[DllImport(Msi)] private static extern IntPtr libmsi_database_new(byte[] path, uint flags, byte[] persist, out IntPtr error);
		[DllImport(Msi)] private static extern bool libmsi_database_commit(IntPtr db, out IntPtr error);
		[DllImport(Msi)] private static extern IntPtr libmsi_query_new(IntPtr db, byte[] query, out IntPtr error);
		[DllImport(Msi)] private static extern bool libmsi_query_execute(IntPtr query, IntPtr record, out IntPtr error);
		[DllImport(Msi)] private static extern IntPtr libmsi_query_fetch(IntPtr query, out IntPtr error);
		[DllImport(Msi)] private static extern bool libmsi_query_close(IntPtr query, out IntPtr error);
		[DllImport(Msi)] private static extern IntPtr libmsi_query_get_column_info(IntPtr query, int info, out IntPtr error);
		[DllImport(Msi)] private static extern IntPtr libmsi_record_new(uint count);
		[DllImport(Msi)] private static extern uint libmsi_record_get_field_count(IntPtr rec);
		[DllImport(Msi)] private static extern bool libmsi_record_is_null(IntPtr rec, uint field);
		[DllImport(Msi)] private static extern bool libmsi_record_set_int(IntPtr rec, uint field, int value);
		[DllImport(Msi)] private static extern int libmsi_record_get_int(IntPtr rec, uint field);
		[DllImport(Msi)] private static extern bool libmsi_record_set_string(IntPtr rec, uint field, byte[] value);
		[DllImport(Msi)] private static extern IntPtr libmsi_record_get_string(IntPtr rec, uint field);
		[DllImport(Msi)] private static extern IntPtr libmsi_summary_info_new(IntPtr db, uint updateCount, out IntPtr error);
		[DllImport(Msi)] private static extern int libmsi_summary_info_get_property_type(IntPtr si, int prop, out IntPtr error);
		[DllImport(Msi)] private static extern IntPtr libmsi_summary_info_get_string(IntPtr si, int prop, out IntPtr error);
		[DllImport(Msi)] private static extern int libmsi_summary_info_get_int(IntPtr si, int prop, out IntPtr error);
		[DllImport(Msi)] private static extern bool libmsi_summary_info_set_string(IntPtr si, int prop, byte[] value, out IntPtr error);
		[DllImport(Msi)] private static extern bool libmsi_summary_info_set_int(IntPtr si, int prop, int value, out IntPtr error);
		[DllImport(Msi)] private static extern bool libmsi_summary_info_persist(IntPtr si, out IntPtr error);

		private static byte[] Utf8(string s) { return s == null ? null : Encoding.UTF8.GetBytes(s + "\0"); }

		private static string FromUtf8(IntPtr p)
		{
			if (p == IntPtr.Zero) return null;
			int n = 0;
			while (Marshal.ReadByte(p, n) != 0) n++;
			var bytes = new byte[n];
			Marshal.Copy(p, bytes, 0, n);
			return Encoding.UTF8.GetString(bytes);
		}

		/// <summary>Throws an InstallerException for a GError set by libmsi (and frees it); does nothing without one.</summary>
		private static void Check(IntPtr error, string what)
		{
			if (error == IntPtr.Zero) return;
			var e = (GError)Marshal.PtrToStructure(error, typeof(GError));
			string detail = FromUtf8(e.Message);
			string code = e.Domain == libmsi_result_error_quark() && e.Code >= 0 && e.Code < ResultNames.Length
				? ResultNames[e.Code] : e.Code.ToString();
			g_error_free(error);
			throw new InstallerException(string.Format("{0} failed ({1}: {2}).", what, code, detail));
		}

		internal static uint FlagsFor(int openMode)
		{
			// MSIDBOPEN_* numbering: 0 read-only, 1 transact, 2 direct, 3 create, 4 create-direct, +32 patch file.
			// libmsi has no separate direct mode; direct databases are opened for transactions.
			uint patch = (openMode & 32) != 0 ? FlagPatch : 0;
			switch (openMode & ~32)
			{
				case 0: return FlagReadOnly | patch;
				case 1: case 2: return FlagTransact | patch;
				case 3: case 4: return FlagCreate | patch;
				default: throw new ArgumentOutOfRangeException("openMode", openMode, "Unknown database open mode.");
			}
		}

		internal static GObjectHandle OpenDatabase(string path, uint flags, string persist)
		{
			if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
			IntPtr error;
			IntPtr db = libmsi_database_new(Utf8(path), flags, Utf8(persist), out error);
			Check(error, "Opening database " + path);
			if (db == IntPtr.Zero) throw new InstallerException("Opening database " + path + " failed.");
			return new GObjectHandle(db);
		}

		internal static void Commit(GObjectHandle db)
		{
			IntPtr error;
			bool ok = libmsi_database_commit(db.Ptr, out error);
			Check(error, "Committing the database");
			if (!ok) throw new InstallerException("Committing the database failed.");
		}

		/// <summary>Prepares a query (Execute runs it; a record there binds the ? markers in order).</summary>
		internal static GObjectHandle Query(GObjectHandle db, string sql)
		{
			IntPtr error;
			IntPtr q = libmsi_query_new(db.Ptr, Utf8(sql), out error);
			Check(error, "Query \"" + sql + "\"");
			if (q == IntPtr.Zero) throw new InstallerException("Query \"" + sql + "\" failed: bad query syntax.");
			return new GObjectHandle(q);
		}

		internal static void Execute(GObjectHandle query, GObjectHandle record, string sql)
		{
			IntPtr error;
			bool ok = libmsi_query_execute(query.Ptr, record == null ? IntPtr.Zero : record.Ptr, out error);
			Check(error, "Executing \"" + sql + "\"");
			if (!ok) throw new InstallerException("Executing \"" + sql + "\" failed.");
		}

		/// <summary>Next row, or null after the last one.</summary>
		internal static GObjectHandle Fetch(GObjectHandle query, string sql)
		{
			IntPtr error;
			IntPtr rec = libmsi_query_fetch(query.Ptr, out error);
			if (rec == IntPtr.Zero)
			{
				// After the last row libmsi returns no record and no error.
				Check(error, "Fetching from \"" + sql + "\"");
				return null;
			}
			if (error != IntPtr.Zero) g_error_free(error);
			return new GObjectHandle(rec);
		}

		internal static void CloseQuery(GObjectHandle query)
		{
			IntPtr error;
			libmsi_query_close(query.Ptr, out error);
			if (error != IntPtr.Zero) g_error_free(error);
		}

		/// <summary>Column names and libmsi type strings ("s72", "I2", "l0", "v0", ...) of an executed query.</summary>
		internal static void ColumnInfo(GObjectHandle query, out string[] names, out string[] types)
		{
			names = ColumnRecord(query, 0);
			types = ColumnRecord(query, 1);
		}

		private static string[] ColumnRecord(GObjectHandle query, int info)
		{
			IntPtr error;
			using (var rec = GObjectHandle.Wrap(libmsi_query_get_column_info(query.Ptr, info, out error)))
			{
				Check(error, "Reading the column information");
				if (rec == null) return new string[0];
				var result = new string[FieldCount(rec)];
				for (int i = 0; i < result.Length; i++) result[i] = GetString(rec, i + 1) ?? string.Empty;
				return result;
			}
		}

		internal static GObjectHandle NewRecord(int count)
		{
			if (count < 0) throw new ArgumentOutOfRangeException("count");
			return new GObjectHandle(libmsi_record_new((uint)count));
		}

		internal static int FieldCount(GObjectHandle rec) { return (int)libmsi_record_get_field_count(rec.Ptr); }
		internal static bool IsNull(GObjectHandle rec, int field) { return libmsi_record_is_null(rec.Ptr, (uint)field); }
		internal static int GetInt(GObjectHandle rec, int field) { return libmsi_record_get_int(rec.Ptr, (uint)field); }

		internal static string GetString(GObjectHandle rec, int field)
		{
			IntPtr p = libmsi_record_get_string(rec.Ptr, (uint)field);
			try { return FromUtf8(p); }
			finally { if (p != IntPtr.Zero) g_free(p); }
		}

		internal static void SetInt(GObjectHandle rec, int field, int value)
		{
			if (!libmsi_record_set_int(rec.Ptr, (uint)field, value)) throw new InstallerException("Setting record field " + field + " failed.");
		}

		/// <summary>A null or empty value makes the field null, as in Windows Installer.</summary>
		internal static void SetString(GObjectHandle rec, int field, string value)
		{
			if (!libmsi_record_set_string(rec.Ptr, (uint)field, Utf8(string.IsNullOrEmpty(value) ? null : value)))
				throw new InstallerException("Setting record field " + field + " failed.");
		}

		/// <summary>A record holding the values for ? markers: null stays null, integers as integers, anything else as text.</summary>
		internal static GObjectHandle ParameterRecord(IList<object> values)
		{
			if (values == null || values.Count == 0) return null;
			var rec = NewRecord(values.Count);
			for (int i = 0; i < values.Count; i++)
			{
				object v = values[i];
				if (v == null) SetString(rec, i + 1, null);
				else if (v is int || v is short || v is byte || v is ushort || v is sbyte || v is Enum) SetInt(rec, i + 1, Convert.ToInt32(v));
				else SetString(rec, i + 1, Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
			}
			return rec;
		}

		/// <summary>Summary information of a database; updateCount 0 opens it for reading only.</summary>
		internal static GObjectHandle SummaryInfo(GObjectHandle db, uint updateCount)
		{
			IntPtr error;
			IntPtr si = libmsi_summary_info_new(db.Ptr, updateCount, out error);
			Check(error, "Reading the summary information");
			if (si == IntPtr.Zero) throw new InstallerException("Reading the summary information failed.");
			return new GObjectHandle(si);
		}

		/// <summary>The property as string (string type), int (int type), or null when it is empty or a file time.</summary>
		internal static object GetSummaryProperty(GObjectHandle si, int pid)
		{
			IntPtr error;
			int type = libmsi_summary_info_get_property_type(si.Ptr, pid, out error);
			Check(error, "Reading summary property " + pid);
			if (type == 1)
			{
				int value = libmsi_summary_info_get_int(si.Ptr, pid, out error);
				Check(error, "Reading summary property " + pid);
				return value;
			}
			if (type == 2)
			{
				IntPtr p = libmsi_summary_info_get_string(si.Ptr, pid, out error);
				Check(error, "Reading summary property " + pid);
				return FromUtf8(p);
			}
			// Any other property type, file time included, comes back as null here, unlike Windows
			// Installer, which returns a file-time property as a date.
			return null;
		}

		internal static void SetSummaryProperty(GObjectHandle si, int pid, object value)
		{
			IntPtr error;
			// A DateTime value reaches Convert.ToInt32, which throws InvalidCastException, so a
			// file-time property can't be set here, unlike Windows Installer, which accepts a date
			// for one.
			bool ok = value is string || value == null
				? libmsi_summary_info_set_string(si.Ptr, pid, Utf8((string)value ?? string.Empty), out error)
				: libmsi_summary_info_set_int(si.Ptr, pid, Convert.ToInt32(value), out error);
			Check(error, "Setting summary property " + pid);
			if (!ok) throw new InstallerException("Setting summary property " + pid + " failed.");
		}

		internal static void PersistSummary(GObjectHandle si)
		{
			IntPtr error;
			bool ok = libmsi_summary_info_persist(si.Ptr, out error);
			Check(error, "Saving the summary information");
			if (!ok) throw new InstallerException("Saving the summary information failed.");
		}
	}
}
