/*
 * Stores prefix-to-namespace pairs for an XPath requirement template and turns a set of them into
 * a dictionary. Each pair points to one ASCMXPathReqTemplate through the XPathRequirement
 * association. That template's NameSpaces collection is what BuildNameSpace reads when the
 * template builds its condition.
 */
namespace AdminStudio.SCCM.Model
{
	using DevExpress.Xpo;
	using System.Collections.Generic;
	using System.Linq;
	using AdminStudio.Utilities;

	/// <summary>
	/// Represents extended "cstblXPathNameSpace"
	/// </summary>
	public class ASCMXPathNameSpace : XPObject
	{
		public static IDictionary<string, string> BuildNameSpace(XPCollection<ASCMXPathNameSpace> namespaces)
		{
			// ToDictionary throws on a duplicate or null Prefix, so the prefixes in the collection
			// must be distinct and non-null; the NameSpace values may repeat.
			return namespaces.ToDictionary(xp => xp.Prefix, xp => xp.NameSpace);
		}

		public ASCMXPathNameSpace(Session session) : base(session) { }

		public ASCMXPathNameSpace() : base(Session.DefaultSession) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		/// <summary>
		/// Prefix to a NameSpace
		/// </summary>
		public string Prefix
		{
			get { return fPrefix; }
			set { SetPropertyValue<string>(nameof(Prefix), ref fPrefix, value); }
		}
		private string fPrefix;

		/// <summary>
		/// NameSpace relating to Prefix
		/// </summary>
		public string NameSpace
		{
			get { return fNameSpace; }
			set { SetPropertyValue<string>(nameof(NameSpace), ref fNameSpace, value); }
		}
		private string fNameSpace;

		/// <summary>
		/// Represents association "ASCMXPathNameSpaceReferencesASCMXPathReqTemplate" mapping
		/// </summary>
		[Association("ASCMXPathNameSpaceReferencesASCMXPathReqTemplate")]
		public ASCMXPathReqTemplate XPathRequirement
		{
			get { return fXPathRequirement; }
			set { SetPropertyValue<ASCMXPathReqTemplate>(nameof(XPathRequirement), ref fXPathRequirement, value); }
		}
		private ASCMXPathReqTemplate fXPathRequirement;
	}
}
