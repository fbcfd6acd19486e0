/*
 * Maps one file row with a path, identifier, version, flags and three integer time columns. Unlike
 * the other trailing-underscore columns in these classes, AppVDirRowID_ is an object reference
 * paired with csVpAppVDirectory.csVpAppVFiles, so setting it ties the file to that directory's
 * collection. VpFileRowID_ stays a plain integer that XPO does not resolve.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	public class csVpAppVFile : XPLiteObject
	{		
		 int fRowID;
		public csVpAppVFile(Session session):base(session){}
		/// <summary>
		/// As in the other lite classes, this constructor uses Session.DefaultSession.
		/// </summary>
		public csVpAppVFile():base(Session.DefaultSession){}
		public override void AfterConstruction(){base.AfterConstruction();
		}
		 [Key(true)]
		public int RowID{
			get { return fRowID; }
			set { SetPropertyValue("RowID", ref fRowID, value); }
		}



		int fVpFileRowID_;
		public int VpFileRowID_{
			get { return fVpFileRowID_; }
			set { SetPropertyValue("VpFileRowID_", ref fVpFileRowID_, value); }
		}



		/// <summary>
		/// The column holds the directory's key, but the property is read and written as a
		/// csVpAppVDirectory object; null means the file has no directory.
		/// </summary>
		csVpAppVDirectory fAppVDirRowID_;
		[Association("csVpAppVFileReferencescsVpAppVDirectory")]
		public csVpAppVDirectory AppVDirRowID_{
			get { return fAppVDirRowID_; }
			set { SetPropertyValue("AppVDirRowID_", ref fAppVDirRowID_, value); }
		}



		string fAppVVFSPath;
		[Size(1024)]
		public string AppVVFSPath{
			get { return fAppVVFSPath; }
			set { SetPropertyValue("AppVVFSPath", ref fAppVVFSPath, value); }
		}



		string fAppVGuid;
		[Size(255)]
		public string AppVGuid{
			get { return fAppVGuid; }
			set { SetPropertyValue("AppVGuid", ref fAppVGuid, value); }
		}



		int fAppVVersion;
		public int AppVVersion{
			get { return fAppVVersion; }
			set { SetPropertyValue("AppVVersion", ref fAppVVersion, value); }
		}



		bool fAppVOverride;
		public bool AppVOverride{
			get { return fAppVOverride; }
			set { SetPropertyValue("AppVOverride", ref fAppVOverride, value); }
		}



		bool fAppVUserData;
		public bool AppVUserData{
			get { return fAppVUserData; }
			set { SetPropertyValue("AppVUserData", ref fAppVUserData, value); }
		}



		bool fAppVFeatureBlock1;
		public bool AppVFeatureBlock1{
			get { return fAppVFeatureBlock1; }
			set { SetPropertyValue("AppVFeatureBlock1", ref fAppVFeatureBlock1, value); }
		}



		bool fAppVApplicationData;
		public bool AppVApplicationData{
			get { return fAppVApplicationData; }
			set { SetPropertyValue("AppVApplicationData", ref fAppVApplicationData, value); }
		}



		bool fIsFont;
		public bool IsFont{
			get { return fIsFont; }
			set { SetPropertyValue("IsFont", ref fIsFont, value); }
		}



		/// <summary>
		/// These time columns are stored as int; their unit and epoch are not set in this class, so
		/// any conversion belongs to the code that reads them.
		/// </summary>
		int fTimeCreated;
		public int TimeCreated{
			get { return fTimeCreated; }
			set { SetPropertyValue("TimeCreated", ref fTimeCreated, value); }
		}



		int fTimeAccessed;
		public int TimeAccessed{
			get { return fTimeAccessed; }
			set { SetPropertyValue("TimeAccessed", ref fTimeAccessed, value); }
		}



		int fTimeModified;
		public int TimeModified{
			get { return fTimeModified; }
			set { SetPropertyValue("TimeModified", ref fTimeModified, value); }
		}


	}
}
