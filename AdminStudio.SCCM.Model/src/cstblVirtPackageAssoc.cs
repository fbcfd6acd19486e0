/*
 * Links a main package to a virtual package by two plain integer row IDs. There are no XPO
 * associations, so neither package is loaded or checked when a row is read or saved.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	public class cstblVirtPackageAssoc : XPLiteObject
	{		
		 int fRowID;
		public cstblVirtPackageAssoc(Session session):base(session){}
		public cstblVirtPackageAssoc():base(Session.DefaultSession){}
		public override void AfterConstruction(){base.AfterConstruction();
		}
		 /// <summary>
		 /// The database generates this key on insert; callers do not set it.
		 /// </summary>
		 [Key(true)]
		public int RowID{
			get { return fRowID; }
			set { SetPropertyValue("RowID", ref fRowID, value); }
		}
		int fMainPkgRowID_;
		public int MainPkgRowID_{
			get { return fMainPkgRowID_; }
			set { SetPropertyValue("MainPkgRowID_", ref fMainPkgRowID_, value); }
		}
		int fVirtPkgRowID_;
		public int VirtPkgRowID_{
			get { return fVirtPkgRowID_; }
			set { SetPropertyValue("VirtPkgRowID_", ref fVirtPkgRowID_, value); }
		}
	}
}
