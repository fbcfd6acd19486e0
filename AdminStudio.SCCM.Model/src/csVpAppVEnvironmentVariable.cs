/*
 * Maps one name/value row linked to a package through the plain integer PkgRowID_. It has no
 * association, so queries must filter on that column themselves. Name and Value each allow up to
 * 1024 characters.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	public class csVpAppVEnvironmentVariable : XPLiteObject
	{		
		 int fRowID;
		public csVpAppVEnvironmentVariable(Session session):base(session){}
		public csVpAppVEnvironmentVariable():base(Session.DefaultSession){}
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



		int fPkgRowID_;
		public int PkgRowID_{
			get { return fPkgRowID_; }
			set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
		}



		string fName;
		[Size(1024)]
		public string Name{
			get { return fName; }
			set { SetPropertyValue("Name", ref fName, value); }
		}



		string fValue;
		[Size(1024)]
		public string Value{
			get { return fValue; }
			set { SetPropertyValue("Value", ref fValue, value); }
		}


	}
}
