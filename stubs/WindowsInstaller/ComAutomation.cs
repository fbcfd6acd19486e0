// Stand-in for the Windows Installer COM automation type library (namespace WindowsInstaller: Installer,
// Database, View, Record, SummaryInfo, MsiOpenDatabaseMode) as the code creates it with `new Installer()`;
// plain classes over libmsi (see Libmsi.cs). Failures surface as COMException, as from the real objects.
// These are not COM objects: Marshal.ReleaseComObject refuses them, so release them with Dispose.
using System;
using System.Runtime.InteropServices;
using LibmsiInterop;
using Dtf = Microsoft.Deployment.WindowsInstaller;

namespace WindowsInstaller
{
	public enum MsiOpenDatabaseMode
	{
		msiOpenDatabaseModeReadOnly = 0,
		msiOpenDatabaseModeTransact = 1,
		msiOpenDatabaseModeDirect = 2,
		msiOpenDatabaseModeCreate = 3,
		msiOpenDatabaseModeCreateDirect = 4,
		msiOpenDatabaseModePatchFile = 32,
	}

	internal static class Com
	{
		private const int E_FAIL = unchecked((int)0x80004005);

		internal static T Call<T>(Func<T> action)
		{
			try
			{
				return action();
			}
			catch (Dtf.InstallerException ex)
			{
				throw new COMException(ex.Message, E_FAIL);
			}
		}

		internal static void Call(Action action)
		{
			Call(() => { action(); return 0; });
		}
	}

	public class Installer : IDisposable
	{
		/// <summary>OpenMode is an MsiOpenDatabaseMode (or its number), or the path of an output database written on Commit.</summary>
		public Database OpenDatabase(string DatabasePath, object OpenMode)
		{
			string persist = OpenMode as string;
			uint flags = persist != null ? Native.FlagTransact : Native.FlagsFor(Convert.ToInt32(OpenMode));
			return new Database(Com.Call(() => Native.OpenDatabase(DatabasePath, flags, persist)), (flags & Native.FlagReadOnly) != 0);
		}

		public Record CreateRecord(int Count)
		{
			return new Record(Com.Call(() => Native.NewRecord(Count)));
		}

		public void Dispose()
		{
		}
	}

	public class Database : IDisposable
	{
		internal readonly GObjectHandle Handle;
		private readonly bool readOnly;

		internal Database(GObjectHandle handle, bool readOnly)
		{
			Handle = handle;
			this.readOnly = readOnly;
		}

		public View OpenView(string Sql)
		{
			return new View(Com.Call(() => Native.Query(Handle, Sql)), Sql);
		}

		public void Commit()
		{
			Com.Call(() => Native.Commit(Handle));
		}

		/// <summary>The summary information; writable (up to 20 changes) unless the database is read-only.</summary>
		public SummaryInfo SummaryInformation
		{
			get { return new SummaryInfo(Com.Call(() => Native.SummaryInfo(Handle, readOnly ? 0u : 20u))); }
		}

		public void Dispose()
		{
			Handle.Dispose();
		}
	}

	public class View : IDisposable
	{
		private readonly GObjectHandle query;
		private readonly string sql;

		internal View(GObjectHandle query, string sql)
		{
			this.query = query;
			this.sql = sql;
		}

		/// <summary>Runs the query; Params binds the ? markers in order.</summary>
		public void Execute(Record Params = null)
		{
			Com.Call(() => Native.Execute(query, Params == null ? null : Params.Handle, sql));
		}

		/// <summary>The next row, or null after the last one.</summary>
		public Record Fetch()
		{
			GObjectHandle rec = Com.Call(() => Native.Fetch(query, sql));
			return rec == null ? null : new Record(rec);
		}

		public void Close()
		{
			Native.CloseQuery(query);
		}

		public void Dispose()
		{
			query.Dispose();
		}
	}

	public class Record : IDisposable
	{
		internal readonly GObjectHandle Handle;

		internal Record(GObjectHandle handle)
		{
			Handle = handle;
			IntegerData = new IntegerFields(this);
		}

		/// <summary>StringData: the field as text, empty when null; setting empty makes it null.</summary>
		public string this[int Field]
		{
			get { return Native.IsNull(Handle, Field) ? string.Empty : Native.GetString(Handle, Field) ?? string.Empty; }
			set { Com.Call(() => Native.SetString(Handle, Field, value)); }
		}

		/// <summary>IntegerData[field]: the field as an integer; MSI_NULL_INTEGER (0x80000000) when null.</summary>
		public IntegerFields IntegerData { get; private set; }

		public int FieldCount { get { return Native.FieldCount(Handle); } }

		public bool IsNull(int Field)
		{
			return Native.IsNull(Handle, Field);
		}

		public void Dispose()
		{
			Handle.Dispose();
		}

		public class IntegerFields
		{
			private readonly Record record;

			internal IntegerFields(Record record)
			{
				this.record = record;
			}

			public int this[int Field]
			{
				get { return Native.IsNull(record.Handle, Field) ? Native.NullInteger : Native.GetInt(record.Handle, Field); }
				set { Com.Call(() => Native.SetInt(record.Handle, Field, value)); }
			}
		}
	}

	public class SummaryInfo : IDisposable
	{
		private readonly GObjectHandle info;

		internal SummaryInfo(GObjectHandle info)
		{
			this.info = info;
			Property = new Properties(this);
		}

		/// <summary>Property[pid]: string, int or null (empty and file-time properties).</summary>
		public Properties Property { get; private set; }

		/// <summary>Writes the changes into the database; the database's Commit then saves them to the file.</summary>
		public void Persist()
		{
			Com.Call(() => Native.PersistSummary(info));
		}

		public void Dispose()
		{
			info.Dispose();
		}

		public class Properties
		{
			private readonly SummaryInfo summary;

			internal Properties(SummaryInfo summary)
			{
				this.summary = summary;
			}

			public object this[int Pid]
			{
				get { return Com.Call(() => Native.GetSummaryProperty(summary.info, Pid)); }
				set { Com.Call(() => Native.SetSummaryProperty(summary.info, Pid, value)); }
			}
		}
	}
}
