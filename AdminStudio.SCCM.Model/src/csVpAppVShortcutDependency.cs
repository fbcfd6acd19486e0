/*
 * Persists one dependency entry of a shortcut: an href and a sysguard path of up to 1024
 * characters, a GUID string of up to 255, and a mandatory flag. AppVShortcutRowID_ is the single
 * side of the association behind csVpAppVShortcut.csVpAppVShortcutDependencys. Assigning it adds
 * the entry to that shortcut's collection.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	// csVpAppVShortcutDependency
	public class csVpAppVShortcutDependency : XPLiteObject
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
		csVpAppVShortcut fAppVShortcutRowID_;
		/// <summary>
		/// The association name must equal the one on csVpAppVShortcut.csVpAppVShortcutDependencys
		/// for XPO to pair the two ends.
		/// </summary>
		[Association(@"csVpAppVShortcutDependencyReferencescsVpAppVShortcut")]
		public csVpAppVShortcut AppVShortcutRowID_
		{
			get
			{
				return fAppVShortcutRowID_;
			}
			set
			{
				SetPropertyValue("AppVShortcutRowID_", ref fAppVShortcutRowID_, value);
			}
		}
		string fHref;
		[Size(1024)]
		public string Href
		{
			get
			{
				return fHref;
			}
			set
			{
				SetPropertyValue("Href", ref fHref, value);
			}
		}
		string fGuid;
		/// <summary>
		/// Within this class the bare name Guid refers to this string property rather than
		/// System.Guid, so the type must be written as System.Guid here. The value is stored as
		/// text and never parsed.
		/// </summary>
		[Size(255)]
		public string Guid
		{
			get
			{
				return fGuid;
			}
			set
			{
				SetPropertyValue("Guid", ref fGuid, value);
			}
		}
		string fSysGuardFile;
		[Size(1024)]
		public string SysGuardFile
		{
			get
			{
				return fSysGuardFile;
			}
			set
			{
				SetPropertyValue("SysGuardFile", ref fSysGuardFile, value);
			}
		}
		bool fIsMandatory;
		public bool IsMandatory
		{
			get
			{
				return fIsMandatory;
			}
			set
			{
				SetPropertyValue("IsMandatory", ref fIsMandatory, value);
			}
		}
		public csVpAppVShortcutDependency(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }
		public csVpAppVShortcutDependency() : base (DevExpress.Xpo.Session.DefaultSession) { }
	}
}
