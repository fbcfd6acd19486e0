/*
 * Holds a compliance level with a title, a description and flags for active, default and custom
 * state. The class is marked NonPersistent, so XPO maps no table to it. ToString shows only the
 * Title, so lists and bound controls display that.
 */
using System.Diagnostics.CodeAnalysis;

using AdminStudio.Utilities;
using DevExpress.Xpo;

namespace AdminStudio
{
	namespace TestCenter
	{
        [DisconnectedObject]
        [NonPersistent]
		public class ASTestCompliance : XPLiteObject
		{
			#region Constructor

			public ASTestCompliance()
				: base(Session.DefaultSession)
			{
			}

			public ASTestCompliance(Session session)
				: base(session)
			{
			}

			public override void AfterConstruction()
			{
				base.AfterConstruction();
			}

			public override string ToString()
			{
				// string.Format turns a null Title into an empty string, so ToString never returns
				// null.
				return string.Format("{0}", Title);
			}

			#endregion

			#region Properties

			int fOID;
			[Key(true)]
			public int OID
			{
				get { return fOID; }
				set { SetPropertyValue<int>("OID", ref fOID, value); }
			}

			string fDescription;
			[Size(200)]
			public string Description
			{
				get { return fDescription; }
				set { SetPropertyValue<string>("Description", ref fDescription, value); }
			}
			string fTitle;
			/// <summary>
			/// Titles are limited to 50 characters, while descriptions above allow 200.
			/// </summary>
			[Size(50)]
			public string Title
			{
				get { return fTitle; }
				set { SetPropertyValue<string>("Title", ref fTitle, value); }
			}

			bool fActive;
			public bool Active
			{
				get { return fActive; }
				set { SetPropertyValue<bool>("Active", ref fActive, value); }
			}

			bool fDefault;
			public bool Default
			{
				get { return fDefault; }
				set { SetPropertyValue<bool>("Default", ref fDefault, value); }
			}

			bool fIsCustom;
			public bool IsCustom
			{
				get { return fIsCustom; }
				set { SetPropertyValue<bool>("IsCustom", ref fIsCustom, value); }
			}

			#endregion
		}
	}
}
