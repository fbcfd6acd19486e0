/*
 * Holds one persisted record of sequencing-environment details for a package. It stores strings of
 * up to 255 characters for the version GUID, sequencer, station, OS, folders, processor, .NET and
 * IE versions and save mode, plus four flags and a numeric timestamp. The package is referenced
 * only by the plain integer PkgRowID_, not by an XPO association. As a result, XPO neither loads
 * the package nor keeps the link consistent, and callers must set and query that id themselves.
 * All writes go through SetPropertyValue so the session tracks changes.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	// csVpAppVHistory
	public class csVpAppVHistory : XPLiteObject
	{
		int fRowID;
		/// <summary>
		/// Key(true) makes RowID database-generated on insert.
		/// </summary>
		[Key(true)]
		public int RowID
		{
			get
			{
				return fRowID;
			}
			set
			{
				SetPropertyValue("RowID", ref fRowID, value);
			}
		}
		int fPkgRowID_;
		/// <summary>
		/// A bare integer column, so nothing here checks that a package with this id exists.
		/// </summary>
		public int PkgRowID_
		{
			get
			{
				return fPkgRowID_;
			}
			set
			{
				SetPropertyValue("PkgRowID_", ref fPkgRowID_, value);
			}
		}
		string fVersionGuid;
		/// <summary>
		/// Size(255) sets the column length; the same limit applies to every string column in this
		/// class.
		/// </summary>
		[Size(255)]
		public string VersionGuid
		{
			get
			{
				return fVersionGuid;
			}
			set
			{
				SetPropertyValue("VersionGuid", ref fVersionGuid, value);
			}
		}
		string fSequencerVersion;
		[Size(255)]
		public string SequencerVersion
		{
			get
			{
				return fSequencerVersion;
			}
			set
			{
				SetPropertyValue("SequencerVersion", ref fSequencerVersion, value);
			}
		}
		string fSequencedBy;
		[Size(255)]
		public string SequencedBy
		{
			get
			{
				return fSequencedBy;
			}
			set
			{
				SetPropertyValue("SequencedBy", ref fSequencedBy, value);
			}
		}
		string fSequencingStation;
		[Size(255)]
		public string SequencingStation
		{
			get
			{
				return fSequencingStation;
			}
			set
			{
				SetPropertyValue("SequencingStation", ref fSequencingStation, value);
			}
		}
		string fOSDetails;
		[Size(255)]
		public string OSDetails
		{
			get
			{
				return fOSDetails;
			}
			set
			{
				SetPropertyValue("OSDetails", ref fOSDetails, value);
			}
		}
		string fSystemFolder;
		[Size(255)]
		public string SystemFolder
		{
			get
			{
				return fSystemFolder;
			}
			set
			{
				SetPropertyValue("SystemFolder", ref fSystemFolder, value);
			}
		}
		string fWindowsFolder;
		[Size(255)]
		public string WindowsFolder
		{
			get
			{
				return fWindowsFolder;
			}
			set
			{
				SetPropertyValue("WindowsFolder", ref fWindowsFolder, value);
			}
		}
		string fUserFolder;
		[Size(255)]
		public string UserFolder
		{
			get
			{
				return fUserFolder;
			}
			set
			{
				SetPropertyValue("UserFolder", ref fUserFolder, value);
			}
		}
		string fSystemType;
		[Size(255)]
		public string SystemType
		{
			get
			{
				return fSystemType;
			}
			set
			{
				SetPropertyValue("SystemType", ref fSystemType, value);
			}
		}
		string fProcessorDetails;
		[Size(255)]
		public string ProcessorDetails
		{
			get
			{
				return fProcessorDetails;
			}
			set
			{
				SetPropertyValue("ProcessorDetails", ref fProcessorDetails, value);
			}
		}
		string fDotNetFrameworkVersion;
		[Size(255)]
		public string DotNetFrameworkVersion
		{
			get
			{
				return fDotNetFrameworkVersion;
			}
			set
			{
				SetPropertyValue("DotNetFrameworkVersion", ref fDotNetFrameworkVersion, value);
			}
		}
		string fIEVersion;
		[Size(255)]
		public string IEVersion
		{
			get
			{
				return fIEVersion;
			}
			set
			{
				SetPropertyValue("IEVersion", ref fIEVersion, value);
			}
		}
		string fSaveMode;
		[Size(255)]
		public string SaveMode
		{
			get
			{
				return fSaveMode;
			}
			set
			{
				SetPropertyValue("SaveMode", ref fSaveMode, value);
			}
		}
		/// <summary>
		/// Boolean columns start as false on a new object until set.
		/// </summary>
		bool fUpgrade;
		public bool Upgrade
		{
			get
			{
				return fUpgrade;
			}
			set
			{
				SetPropertyValue("Upgrade", ref fUpgrade, value);
			}
		}
		bool fRemoteDesktop;
		public bool RemoteDesktop
		{
			get
			{
				return fRemoteDesktop;
			}
			set
			{
				SetPropertyValue("RemoteDesktop", ref fRemoteDesktop, value);
			}
		}
		bool fTerminalServices;
		public bool TerminalServices
		{
			get
			{
				return fTerminalServices;
			}
			set
			{
				SetPropertyValue("TerminalServices", ref fTerminalServices, value);
			}
		}
		bool fLastBootNormal;
		public bool LastBootNormal
		{
			get
			{
				return fLastBootNormal;
			}
			set
			{
				SetPropertyValue("LastBootNormal", ref fLastBootNormal, value);
			}
		}
		/// <summary>
		/// Stored as a double with no unit or epoch defined here, so code writing and reading it
		/// must agree on one.
		/// </summary>
		double fTimeStamp;
		public double TimeStamp
		{
			get
			{
				return fTimeStamp;
			}
			set
			{
				SetPropertyValue("TimeStamp", ref fTimeStamp, value);
			}
		}
		public csVpAppVHistory(Session session) : base(session) { }
		/// <summary>
		/// XPO calls AfterConstruction only for newly created objects, not ones loaded from the
		/// database, so defaults for new records belong here; for now it adds nothing to the base
		/// behavior.
		/// </summary>
		public override void AfterConstruction() { base.AfterConstruction(); }
		/// <summary>
		/// Binds the object to the shared default session.
		/// </summary>
		public csVpAppVHistory() : base (DevExpress.Xpo.Session.DefaultSession) { }
	}
}
