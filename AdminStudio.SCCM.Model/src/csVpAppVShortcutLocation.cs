/*
 * Persists one place where a shortcut appears, holding a display name of up to 255 characters and
 * location and icon path strings of up to 1024. AppVShortcutRowID_ ties the record to its
 * csVpAppVShortcut through the association behind that shortcut's csVpAppVShortcutLocations
 * collection. A location with no shortcut set belongs to no collection.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;

namespace AdminStudio.SCCM.Model
{
	// csVpAppVShortcutLocation
	public class csVpAppVShortcutLocation : XPLiteObject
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
		/// The association name must match the one on csVpAppVShortcut.csVpAppVShortcutLocations,
		/// or XPO cannot pair the two ends.
		/// </summary>
		[Association(@"csVpAppVShortcutLocationReferencescsVpAppVShortcut")]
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
		string fDisplayName;
		[Size(255)]
		public string DisplayName
		{
			get
			{
				return fDisplayName;
			}
			set
			{
				SetPropertyValue("DisplayName", ref fDisplayName, value);
			}
		}
		string fLocation;
		[Size(1024)]
		public string Location
		{
			get
			{
				return fLocation;
			}
			set
			{
				SetPropertyValue("Location", ref fLocation, value);
			}
		}
		string fIconPath;
		[Size(1024)]
		public string IconPath
		{
			get
			{
				return fIconPath;
			}
			set
			{
				SetPropertyValue("IconPath", ref fIconPath, value);
			}
		}
		public csVpAppVShortcutLocation(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }
		public csVpAppVShortcutLocation() : base (DevExpress.Xpo.Session.DefaultSession) { }
	}
}
