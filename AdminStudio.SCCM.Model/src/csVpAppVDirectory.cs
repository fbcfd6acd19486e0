/*
 * Maps one directory row, keyed by RowID, with a path, identifier, version and four flag columns.
 * As an XPLiteObject it has no Oid, optimistic-lock field or deferred deletion. The files in the
 * directory are reached through csVpAppVFiles, paired with csVpAppVFile.AppVDirRowID_. The other
 * row-ID columns are plain integers that XPO does not resolve to objects.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	public class csVpAppVDirectory : XPLiteObject
	{		
		 int fRowID;
		public csVpAppVDirectory(Session session):base(session){}
		/// <summary>
		/// The parameterless constructor binds to Session.DefaultSession, so objects made with it
		/// join that shared session instead of the caller's.
		/// </summary>
		public csVpAppVDirectory():base(Session.DefaultSession){}
		public override void AfterConstruction(){base.AfterConstruction();
		}
		 /// <summary>
		 /// Key(true) has the database generate RowID on insert, so callers do not assign it.
		 /// </summary>
		 [Key(true)]
		public int RowID{
			get { return fRowID; }
			set { SetPropertyValue("RowID", ref fRowID, value); }
		}



		int fVpDirRowID_;
		public int VpDirRowID_{
			get { return fVpDirRowID_; }
			set { SetPropertyValue("VpDirRowID_", ref fVpDirRowID_, value); }
		}



		int fPkgRowID_;
		public int PkgRowID_{
			get { return fPkgRowID_; }
			set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
		}



		/// <summary>
		/// A plain int rather than a reference, so XPO neither loads the parent directory nor
		/// checks that it exists.
		/// </summary>
		int fAppVDir_ParentRowID_;
		public int AppVDir_ParentRowID_{
			get { return fAppVDir_ParentRowID_; }
			set { SetPropertyValue("AppVDir_ParentRowID_", ref fAppVDir_ParentRowID_, value); }
		}



		string fAppVVFSPath;
		/// <summary>
		/// Size(1024) widens the column beyond XPO's default string size of 100 characters.
		/// </summary>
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




		/// <summary>
		/// Pairs with csVpAppVFile.AppVDirRowID_ through the association name; the collection loads
		/// on first access.
		/// </summary>
		[Association("csVpAppVFileReferencescsVpAppVDirectory",typeof(csVpAppVFile))]
		public XPCollection<csVpAppVFile> csVpAppVFiles { 
			get { return GetCollection<csVpAppVFile>("csVpAppVFiles"); }
		}


	}
}
