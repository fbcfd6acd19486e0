/*
 * Persists one shortcut record of a package and acts as the parent for three kinds of child
 * records. Each XPCollection is the many side of an association whose single side is the
 * AppVShortcutRowID_ reference on csVpAppVShortcutLocation, csVpAppVShortcutDependency or
 * csVpAppVShortcutScript. XPO keeps both sides in step when either is changed. The package itself
 * is linked only by the plain integer PkgRowID_. Name is limited to 255 characters and the other
 * strings to 1024.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	// csVpAppVShortcut
	public class csVpAppVShortcut : XPLiteObject
	{
		int fRowID;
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
		/// Plain integer link to the package; XPO neither loads nor checks it.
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
		string fName;
		[Size(255)]
		public string Name
		{
			get
			{
				return fName;
			}
			set
			{
				SetPropertyValue("Name", ref fName, value);
			}
		}
		string fTarget;
		[Size(1024)]
		public string Target
		{
			get
			{
				return fTarget;
			}
			set
			{
				SetPropertyValue("Target", ref fTarget, value);
			}
		}
		string fArguments;
		[Size(1024)]
		public string Arguments
		{
			get
			{
				return fArguments;
			}
			set
			{
				SetPropertyValue("Arguments", ref fArguments, value);
			}
		}
		string fWorkingDirectory;
		[Size(1024)]
		public string WorkingDirectory
		{
			get
			{
				return fWorkingDirectory;
			}
			set
			{
				SetPropertyValue("WorkingDirectory", ref fWorkingDirectory, value);
			}
		}
		string fTargetVersion;
		[Size(1024)]
		public string TargetVersion
		{
			get
			{
				return fTargetVersion;
			}
			set
			{
				SetPropertyValue("TargetVersion", ref fTargetVersion, value);
			}
		}
		[Association(@"csVpAppVShortcutLocationReferencescsVpAppVShortcut", typeof(csVpAppVShortcutLocation))]
		public XPCollection<csVpAppVShortcutLocation> csVpAppVShortcutLocations { get { return GetCollection<csVpAppVShortcutLocation>("csVpAppVShortcutLocations"); } }
		bool fTerminateChildren;
		public bool TerminateChildren
		{
			get
			{
				return fTerminateChildren;
			}
			set
			{
				SetPropertyValue("TerminateChildren", ref fTerminateChildren, value);
			}
		}
		[Association(@"csVpAppVShortcutDependencyReferencescsVpAppVShortcut", typeof(csVpAppVShortcutDependency))]
		public XPCollection<csVpAppVShortcutDependency> csVpAppVShortcutDependencys { get { return GetCollection<csVpAppVShortcutDependency>("csVpAppVShortcutDependencys"); } }
		string fIconSrcFile;
		[Size(1024)]
		public string IconSrcFile
		{
			get
			{
				return fIconSrcFile;
			}
			set
			{
				SetPropertyValue("IconSrcFile", ref fIconSrcFile, value);
			}
		}
		int fIconSrcFileIndex;
		/// <summary>
		/// Integer companion to IconSrcFile; it starts at 0 on new objects.
		/// </summary>
		public int IconSrcFileIndex
		{
			get
			{
				return fIconSrcFileIndex;
			}
			set
			{
				SetPropertyValue("IconSrcFileIndex", ref fIconSrcFileIndex, value);
			}
		}
		string fAppVSysguardFile;
		[Size(1024)]
		public string AppVSysguardFile
		{
			get
			{
				return fAppVSysguardFile;
			}
			set
			{
				SetPropertyValue("AppVSysguardFile", ref fAppVSysguardFile, value);
			}
		}
		long fAppVTotalFileSize;
		/// <summary>
		/// A 64-bit number here, whereas csVpAppVPackage keeps its AppVTotalFileSize as text, so
		/// copying between the two needs a conversion.
		/// </summary>
		public long AppVTotalFileSize
		{
			get
			{
				return fAppVTotalFileSize;
			}
			set
			{
				SetPropertyValue("AppVTotalFileSize", ref fAppVTotalFileSize, value);
			}
		}
		[Association(@"csVpAppVShortcutScriptReferencescsVpAppVShortcut", typeof(csVpAppVShortcutScript))]
		public XPCollection<csVpAppVShortcutScript> csVpAppVShortcutScripts { get { return GetCollection<csVpAppVShortcutScript>("csVpAppVShortcutScripts"); } }
		public csVpAppVShortcut(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }
		public csVpAppVShortcut() : base (DevExpress.Xpo.Session.DefaultSession) { }
	}
}
