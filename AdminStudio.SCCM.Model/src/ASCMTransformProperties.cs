/*
 * Maps rows of the cstblTransformProperties table. Each row ties a package, through the PkgRowID_
 * association, to a product code, product version and upgrade code, plus an integer
 * TransformPkgRowID_. The class only holds data and computes nothing.
 */
namespace AdminStudio.SCCM.Model
{
	using System;
	using DevExpress.Xpo;

	/// <summary>
	///  Represents "cstblTransformProperties" in cmdmgmt
	/// </summary>
	[Persistent("cstblTransformProperties")]
	public class ASCMTransformProperties : XPLiteObject
	{
		public ASCMTransformProperties(Session session) : base(session) { }

		public ASCMTransformProperties() : base(Session.DefaultSession) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		/// <summary>
		/// Key(true) makes the database generate this key, so new objects read zero until they are
		/// saved.
		/// </summary>
		[Key(true)]
		public Int32 RowID
		{
			get { return fRowID; }
			set { SetPropertyValue<Int32>(nameof(RowID), ref fRowID, value); }
		}
		private Int32 fRowID;

		/// <summary>
		/// Represents association "ASCMTransformPropertiesReferencesASCMPackage" mapping
		/// </summary>
		[Association("ASCMTransformPropertiesReferencesASCMPackage")]
		public ASCMPackage PkgRowID_
		{
			get { return fPkgRowID_; }
			set { SetPropertyValue<ASCMPackage>(nameof(PkgRowID_), ref fPkgRowID_, value); }
		}
		private ASCMPackage fPkgRowID_;
		
		/// <summary>
		/// This is a plain int and not an association, so XPO loads it as a number and never
		/// resolves it to an ASCMPackage object.
		/// </summary>
		public Int32 TransformPkgRowID_
		{
			get { return fTransformPkgRowID_; }
			set { SetPropertyValue<Int32>(nameof(TransformPkgRowID_), ref fTransformPkgRowID_, value); }
		}
		private Int32 fTransformPkgRowID_;

		public string ProductCode
		{
			get { return fProductCode; }
			set { SetPropertyValue<string>(nameof(ProductCode), ref fProductCode, value); }
		}
		private string fProductCode;

		public string ProductVersion
		{
			get { return fProductVersion; }
			set { SetPropertyValue<string>(nameof(ProductVersion), ref fProductVersion, value); }
		}
		private string fProductVersion;

		public string UpgradeCode
		{
			get { return fUpgradeCode; }
			set { SetPropertyValue<string>(nameof(UpgradeCode), ref fUpgradeCode, value); }
		}
		private string fUpgradeCode;
	}
}
