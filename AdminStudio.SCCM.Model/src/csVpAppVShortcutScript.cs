/*
 * Persists one script attached to a shortcut: an unlimited-length body, integer success result,
 * abort result and timeout, three one-byte codes and two flags. AppVShortcutRowID_ links it to its
 * csVpAppVShortcut through the association behind csVpAppVShortcutScripts. Nothing here runs or
 * validates the script. The numeric fields are stored as given, and new objects start with zeros
 * and false.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	// csVpAppVShortcutScript
	public class csVpAppVShortcutScript : XPLiteObject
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
		[Association(@"csVpAppVShortcutScriptReferencescsVpAppVShortcut")]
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
		string fBody;
		/// <summary>
		/// Size(-1) gives an unlimited-length column, so long script text is not cut to a fixed
		/// width.
		/// </summary>
		[Size(-1)]
		public string Body
		{
			get
			{
				return fBody;
			}
			set
			{
				SetPropertyValue("Body", ref fBody, value);
			}
		}
		int fSuccessResult;
		public int SuccessResult
		{
			get
			{
				return fSuccessResult;
			}
			set
			{
				SetPropertyValue("SuccessResult", ref fSuccessResult, value);
			}
		}
		int fAbortResult;
		public int AbortResult
		{
			get
			{
				return fAbortResult;
			}
			set
			{
				SetPropertyValue("AbortResult", ref fAbortResult, value);
			}
		}
		int fTimeout;
		/// <summary>
		/// No unit is fixed in this class; the value is stored as written.
		/// </summary>
		public int Timeout
		{
			get
			{
				return fTimeout;
			}
			set
			{
				SetPropertyValue("Timeout", ref fTimeout, value);
			}
		}
		byte fType;
		/// <summary>
		/// Inside this class the bare name Type means this byte property, not System.Type, which
		/// must be fully qualified here.
		/// </summary>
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
		byte fEvent;
		/// <summary>
		/// Event and Timing are stored as raw byte codes; this class defines no named values for
		/// them.
		/// </summary>
		public byte Event
		{
			get
			{
				return fEvent;
			}
			set
			{
				SetPropertyValue("Event", ref fEvent, value);
			}
		}
		byte fTiming;
		public byte Timing
		{
			get
			{
				return fTiming;
			}
			set
			{
				SetPropertyValue("Timing", ref fTiming, value);
			}
		}
		bool fWaitForFinish;
		public bool WaitForFinish
		{
			get
			{
				return fWaitForFinish;
			}
			set
			{
				SetPropertyValue("WaitForFinish", ref fWaitForFinish, value);
			}
		}
		bool fRunInProtectedEnvironment;
		public bool RunInProtectedEnvironment
		{
			get
			{
				return fRunInProtectedEnvironment;
			}
			set
			{
				SetPropertyValue("RunInProtectedEnvironment", ref fRunInProtectedEnvironment, value);
			}
		}
		public csVpAppVShortcutScript(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }
		public csVpAppVShortcutScript() : base (DevExpress.Xpo.Session.DefaultSession) { }
	}
}
