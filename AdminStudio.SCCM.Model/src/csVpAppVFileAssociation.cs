/*
 * Maps one file-association row tied to a package by the plain integer PkgRowID_. It carries
 * target, description, extension, program ID, MIME type, edit flags, perceived type and a ShellNew
 * flag. Its verbs are reached through csVpAppVFileAssocVerbs, and XPO pairs that collection with
 * the reference on csVpAppVFileAssocVerb only while both use the same association name.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	public class csVpAppVFileAssociation : XPLiteObject
	{		
		int fRowID;
		public csVpAppVFileAssociation(Session session):base(session){}
		public csVpAppVFileAssociation():base(Session.DefaultSession){}
		public override void AfterConstruction(){base.AfterConstruction();
		}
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



		string fTarget;
		[Size(1024)]
		public string Target{
			get { return fTarget; }
			set { SetPropertyValue("Target", ref fTarget, value); }
		}



		string fDescription;
		[Size(1024)]
		public string Description{
			get { return fDescription; }
			set { SetPropertyValue("Description", ref fDescription, value); }
		}



		string fExtension;
		/// <summary>
		/// At 25 characters, much narrower than the 1024-character text columns beside it.
		/// </summary>
		[Size(25)]
		public string Extension{
			get { return fExtension; }
			set { SetPropertyValue("Extension", ref fExtension, value); }
		}



		string fprogId;
		[Size(1024)]
		public string progId{
			get { return fprogId; }
			set { SetPropertyValue("progId", ref fprogId, value); }
		}



		string fMIME;
		[Size(1024)]
		public string MIME{
			get { return fMIME; }
			set { SetPropertyValue("MIME", ref fMIME, value); }
		}



		/// <summary>
		/// A long maps to a 64-bit column, so flag values beyond the int range still fit.
		/// </summary>
		long fEditFlags;
		public long EditFlags{
			get { return fEditFlags; }
			set { SetPropertyValue("EditFlags", ref fEditFlags, value); }
		}



		string fPerceivedType;
		[Size(1024)]
		public string PerceivedType{
			get { return fPerceivedType; }
			set { SetPropertyValue("PerceivedType", ref fPerceivedType, value); }
		}



		bool fShellNewEnabled;
		public bool ShellNewEnabled{
			get { return fShellNewEnabled; }
			set { SetPropertyValue("ShellNewEnabled", ref fShellNewEnabled, value); }
		}




		/// <summary>
		/// Loaded lazily on first access and filled with the verb rows whose reference points back
		/// to this association.
		/// </summary>
		[Association("csVpAppVFileAssocVerbReferencescsVpAppVFileAssociation",typeof(csVpAppVFileAssocVerb))]
		public XPCollection<csVpAppVFileAssocVerb> csVpAppVFileAssocVerbs { 
			get { return GetCollection<csVpAppVFileAssocVerb>("csVpAppVFileAssocVerbs"); }
		}


	}
}
