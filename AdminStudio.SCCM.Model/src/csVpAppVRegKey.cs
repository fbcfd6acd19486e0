/*
 * Persists one registry key record for a package. It is linked to the package by the integer
 * PkgRowID_ and to a parent key by the integer AppVRegKey_ParentRowID_, so any key tree is rebuilt
 * from row ids rather than loaded by XPO. Its values are reached through csVpAppVRegValues, the
 * many side of the association whose single side is csVpAppVRegValue.AppVRegKeyRowID_.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	// csVpAppVRegKey
	public class csVpAppVRegKey : XPLiteObject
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
		/// <summary>
		/// A plain integer rather than a reference, so XPO neither loads nor validates the parent
		/// key.
		/// </summary>
		int fAppVRegKey_ParentRowID_;
		public int AppVRegKey_ParentRowID_
		{
			get
			{
				return fAppVRegKey_ParentRowID_;
			}
			set
			{
				SetPropertyValue("AppVRegKey_ParentRowID_", ref fAppVRegKey_ParentRowID_, value);
			}
		}
		string fKeyPath;
		[Size(1024)]
		public string KeyPath
		{
			get
			{
				return fKeyPath;
			}
			set
			{
				SetPropertyValue("KeyPath", ref fKeyPath, value);
			}
		}
		bool fAppVOverride;
		public bool AppVOverride
		{
			get
			{
				return fAppVOverride;
			}
			set
			{
				SetPropertyValue("AppVOverride", ref fAppVOverride, value);
			}
		}
		/// <summary>
		/// GetCollection loads the related values from the session on first access; adding or
		/// removing items updates each value's AppVRegKeyRowID_ reference to match.
		/// </summary>
		[Association(@"csVpAppVRegValueReferencescsVpAppVRegKey", typeof(csVpAppVRegValue))]
		public XPCollection<csVpAppVRegValue> csVpAppVRegValues { get { return GetCollection<csVpAppVRegValue>("csVpAppVRegValues"); } }
		public csVpAppVRegKey(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }
		public csVpAppVRegKey() : base (DevExpress.Xpo.Session.DefaultSession) { }
	}
}
