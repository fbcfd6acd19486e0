/*
 * Holds an XPath custom requirement template and converts it into an XPathRequirementTemplate
 * condition. The template keeps a file name and path, subfolder and 64-bit flags, the query text
 * and its namespace pairs. CreateTemplate copies each setting and builds the prefix map through
 * ASCMXPathNameSpace.BuildNameSpace. It then sets the logical name, and the data type from the
 * first metadata entry.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;
	using AdminStudio.Utilities;

	/// <summary>
	///  Represents "cstblXPathRequirementTemplate" table 
	/// </summary>
	public class ASCMXPathReqTemplate : ASCMCustomRequirementTemplate
    {
		public static CustomRequirementCondition CreateTemplate(ASCMCustomRequirementTemplate template)
		{
			// The cast throws InvalidCastException for any other ASCMCustomRequirementTemplate
			// subclass, so callers must pass an ASCMXPathReqTemplate.
			ASCMXPathReqTemplate requirement = (ASCMXPathReqTemplate)template;
			XPathRequirementTemplate xpathRequirement = new XPathRequirementTemplate
			{
				FileName = requirement.FileName,
				FilePath = requirement.FilePath,
				IncludeSubFolders = requirement.IncludeSubFolders,
				 AssociatedWith64BitApplication = requirement.AssociatedWith64BitApplication,
				XPathQuery = requirement.XPathQuery,
				NameSpaces = ASCMXPathNameSpace.BuildNameSpace(requirement.NameSpaces)
			};

			xpathRequirement.LogicalName = requirement.LogicalName;
			// At least one metadata entry must exist; only the DataType of the first entry is
			// used.
			xpathRequirement.DataType = template.CustomRequirementTemplateMetaData[0].DataType;
			return xpathRequirement;
		}

		public ASCMXPathReqTemplate(Session session) : base(session) { }

		public ASCMXPathReqTemplate() : base(Session.DefaultSession) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		public string FilePath
		{
			get { return fFilePath; }
			set { SetPropertyValue<string>(nameof(FilePath), ref fFilePath, value); }
		}
		private string fFilePath;


		public string FileName
		{
			get { return fFileName; }
			set { SetPropertyValue<string>(nameof(FileName), ref fFileName, value); }
		}
		private string fFileName;

		/// <summary>
		/// Unlimited size removes XPO's default string length limit from this column, so long
		/// queries are stored in full.
		/// </summary>
		[Size(SizeAttribute.Unlimited)]
		public string XPathQuery
		{
			get { return fXPathQuery; }
			set { SetPropertyValue<string>(nameof(XPathQuery), ref fXPathQuery, value); }
		}
		private string fXPathQuery;

		public bool IncludeSubFolders
		{
			get { return fIncludeSubFolders; }
			set { SetPropertyValue<bool>(nameof(IncludeSubFolders), ref fIncludeSubFolders, value); }
		}
		private bool fIncludeSubFolders;

		public bool AssociatedWith64BitApplication
		{
			get { return fAssociatedWith64BitApplication; }
			set { SetPropertyValue<bool>(nameof(AssociatedWith64BitApplication), ref fAssociatedWith64BitApplication, value); }
		}
		private bool fAssociatedWith64BitApplication;

		/// <summary>
		/// Represents association "ASCMXPathNameSpaceReferencesASCMXPathReqTemplate" mapping
		/// </summary>
		[Association("ASCMXPathNameSpaceReferencesASCMXPathReqTemplate", typeof(ASCMXPathNameSpace))]
		public XPCollection<ASCMXPathNameSpace> NameSpaces
		{
			// CreateTemplate reads this collection to build the prefix-to-namespace dictionary.
			get { return GetCollection<ASCMXPathNameSpace>(nameof(NameSpaces)); }
		}
	}
}
