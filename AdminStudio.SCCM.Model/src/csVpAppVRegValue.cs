/*
 * Persists one named registry value with unlimited-length data text and a one-byte type code. The
 * value is owned by a csVpAppVRegKey through an XPO association. Setting AppVRegKeyRowID_ places
 * the value in that key's csVpAppVRegValues collection, and clearing it removes it.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	// csVpAppVRegValue
	public class csVpAppVRegValue : XPLiteObject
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
		csVpAppVRegKey fAppVRegKeyRowID_;
		[Association(@"csVpAppVRegValueReferencescsVpAppVRegKey")]
		public csVpAppVRegKey AppVRegKeyRowID_
		{
			get
			{
				return fAppVRegKeyRowID_;
			}
			set
			{
				SetPropertyValue("AppVRegKeyRowID_", ref fAppVRegKeyRowID_, value);
			}
		}
		string fValueName;
		[Size(1024)]
		public string ValueName
		{
			get
			{
				return fValueName;
			}
			set
			{
				SetPropertyValue("ValueName", ref fValueName, value);
			}
		}
		string fValueData;
		/// <summary>
		/// Size(-1) maps to an unlimited-length column, unlike the 1024-character ValueName.
		/// </summary>
		[Size(-1)]
		public string ValueData
		{
			get
			{
				return fValueData;
			}
			set
			{
				SetPropertyValue("ValueData", ref fValueData, value);
			}
		}
		/// <summary>
		/// Inside this class the bare name Type resolves to this byte property, so System.Type must
		/// be written with its namespace here.
		/// </summary>
		byte fType;
		public byte Type
		{
			get
			{
				return fType;
			}
			set
			{
				SetPropertyValue("Type", ref fType, value);
			}
		}
		public csVpAppVRegValue(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }
		public csVpAppVRegValue() : base (DevExpress.Xpo.Session.DefaultSession) { }
	}
}
