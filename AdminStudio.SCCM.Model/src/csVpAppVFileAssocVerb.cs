/*
 * Maps one persisted record onto an XPO lite object that holds eight string columns: name,
 * description, arguments, four DDE fields and target, each capped at 1024 characters. Every setter
 * goes through SetPropertyValue so the session sees the change. RowID is generated by the
 * database. FileAssocRowID_ links the record to its owning csVpAppVFileAssociation through a named
 * XPO association.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;

namespace AdminStudio.SCCM.Model
{
	// csVpAppVFileAssocVerb
	public class csVpAppVFileAssocVerb : XPLiteObject
	{
		int fRowID;
		/// <summary>
		/// Key(true) lets the database generate RowID on insert, so code creating new objects does
		/// not assign it.
		/// </summary>
		[Key(true)]
		public int RowID
		{
			get
			{
				return fRowID;
			}
			set
			{
				// SetPropertyValue stores the value and raises the change notification XPO uses to
				// mark the object modified; writing fRowID directly would skip that.
				SetPropertyValue("RowID", ref fRowID, value);
			}
		}
		csVpAppVFileAssociation fFileAssocRowID_;
		/// <summary>
		/// XPO pairs this reference with a collection carrying the same association name, so
		/// renaming the string on one side only breaks the link.
		/// </summary>
		[Association(@"csVpAppVFileAssocVerbReferencescsVpAppVFileAssociation")]
		public csVpAppVFileAssociation FileAssocRowID_
		{
			get
			{
				return fFileAssocRowID_;
			}
			set
			{
				SetPropertyValue("FileAssocRowID_", ref fFileAssocRowID_, value);
			}
		}
		string fName;
		/// <summary>
		/// Size(1024) sets the column length XPO uses for this string.
		/// </summary>
		[Size(1024)]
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
		string fDescription;
		[Size(1024)]
		public string Description
		{
			get
			{
				return fDescription;
			}
			set
			{
				SetPropertyValue("Description", ref fDescription, value);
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
		string fDDEApplication;
		[Size(1024)]
		public string DDEApplication
		{
			get
			{
				return fDDEApplication;
			}
			set
			{
				SetPropertyValue("DDEApplication", ref fDDEApplication, value);
			}
		}
		string fDDETopic;
		[Size(1024)]
		public string DDETopic
		{
			get
			{
				return fDDETopic;
			}
			set
			{
				SetPropertyValue("DDETopic", ref fDDETopic, value);
			}
		}
		string fDDECommand;
		[Size(1024)]
		public string DDECommand
		{
			get
			{
				return fDDECommand;
			}
			set
			{
				SetPropertyValue("DDECommand", ref fDDECommand, value);
			}
		}
		string fDDEIfexec;
		[Size(1024)]
		public string DDEIfexec
		{
			get
			{
				return fDDEIfexec;
			}
			set
			{
				SetPropertyValue("DDEIfexec", ref fDDEIfexec, value);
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
		public csVpAppVFileAssocVerb(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }
		/// <summary>
		/// Uses the shared default session, so objects made this way are not tied to a session the
		/// caller controls.
		/// </summary>
		public csVpAppVFileAssocVerb() : base (DevExpress.Xpo.Session.DefaultSession) { }
	}
}
