using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AdminStudio.SCCM.Interfaces;
using AdminStudio.SCCM.Model.MobileTestingDataModelCode;
using AdminStudio.Utilities;
using AdminStudio.Utilities.TestCenter;

namespace AdminStudio.SCCM.Model.Disconnected
{
	// Catalog objects as they leave the data layer and travel to clients: plain data contracts
	// holding the values of the model classes marked [DisconnectedObject], without their
	// session. DynamicConverter fills them from a model object by property name, and the data
	// layer loads some straight from stored procedures whose columns carry these names.

	/// <summary>
	/// A row of the test center tree, as the client reads it.
	/// </summary>
	public interface IASTestCenterTree
	{
		int Parent { get; }
		int Member { get; }
		int PkgRowID_ { get; }
		string Name { get; }
		int GType { get; }
		byte[] Icon { get; }
		int AppID { get; }
		TestStates Quality { get; }
		TestStates AppCompat { get; }
		TestStates MsixConversionCompat { get; }
		TestStates Conflicts { get; }
		TestStates Virtualization { get; }
		TestStates RemoteApp { get; }
		TestStates WebApp { get; }
		TestStates Risk { get; }
		bool IsPackage { get; }
	}

	/// <summary>
	/// A catalog package (deployment type). Mirrors ASCMPackage of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASCMPackageDisconnected
	{
		[DataMember]
		public int RowID { get; set; }

		[DataMember]
		public string PackageCode { get; set; }

		[DataMember]
		public string ProductCode { get; set; }

		[DataMember]
		public string ProductVersion { get; set; }

		[DataMember]
		public string UpgradeCode { get; set; }

		[DataMember]
		public string ProductName { get; set; }

		[DataMember]
		public string Manufacturer { get; set; }

		[DataMember]
		public int ProductLanguage { get; set; }

		[DataMember]
		public string FileName { get; set; }

		[DataMember]
		public string Comments { get; set; }

		[DataMember]
		public DateTime ImportDate { get; set; }

		[DataMember]
		public DateTime FileModifiedDate { get; set; }

		[DataMember]
		public PackageType Flags { get; set; }

		[DataMember]
		public string DisplayedProductName { get; set; }

		[DataMember]
		public string OriginalMsiFileName { get; set; }

		[DataMember]
		public int SoftwareRepositoryFlag { get; set; }

		[DataMember]
		public string OriginalPackageLocation { get; set; }

		[DataMember]
		public bool InSoftwareRepository { get; set; }

		[DataMember]
		public string SubscribedText { get; set; }

		[DataMember]
		public string ConflictResultsText { get; set; }

		[DataMember]
		public string TransformsText { get; set; }

		[DataMember]
		public string InstallCommandLine { get; set; }

		[DataMember]
		public string UnInstallCommandLine { get; set; }

		[DataMember]
		public string PackagePath { get; set; }

		[DataMember]
		public string InstallationLocation { get; set; }

		[DataMember]
		public List<string> Transforms { get; set; }

		[DataMember]
		public List<string> TransformFilePaths { get; set; }

		[DataMember]
		public List<string> PatchFilePaths { get; set; }

		[DataMember]
		public string PatchesText { get; set; }

		[DataMember]
		public int ParentCount { get; set; }

		[DataMember]
		public string LanguageDisplayName { get; set; }

		[DataMember]
		public bool IsSigned { get; set; }
	}

	/// <summary>
	/// A catalog application. Mirrors ASCMApplication of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASCMApplicationDisconnected
	{
		[DataMember]
		public int Oid { get; set; }

		[DataMember]
		public string CategoryNames { get; set; }

		[DataMember]
		public int GroupID { get; set; }

		[DataMember]
		public int Version { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string ScopeID { get; set; }

		[DataMember]
		public string ApplicationID { get; set; }

		[DataMember]
		public byte[] Icon { get; set; }
	}

	/// <summary>
	/// A catalog group or application folder. Mirrors ASCMGroups of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASCMGroupsDisconnected
	{
		[DataMember]
		public int RowID { get; set; }

		[DataMember]
		public string GroupName { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string Comments { get; set; }

		[DataMember]
		public int Properties { get; set; }

		[DataMember]
		public DateTime CreatedDate { get; set; }

		[DataMember]
		public DateTime ModifiedDate { get; set; }
	}

	/// <summary>
	/// The catalog's schema version and build. Mirrors CSSysSchemaInfo of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class CSSysSchemaInfoDisconnected
	{
		[DataMember]
		public string SchemaVersion { get; set; }

		[DataMember]
		public int RowId { get; set; }

		[DataMember]
		public int UniqueId { get; set; }

		[DataMember]
		public string LastUser { get; set; }

		[DataMember]
		public DateTime LastUsed { get; set; }

		[DataMember]
		public string ExtendedAttributesFile { get; set; }

		[DataMember]
		public byte[] ExtendedAttributesData { get; set; }
	}

	/// <summary>
	/// A package category. Mirrors ASCategories of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASCategoriesDisconnected
	{
		[DataMember]
		public int Oid { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public int CategoryID { get; set; }

		[DataMember]
		public int Parent { get; set; }
	}

	/// <summary>
	/// A package template. Mirrors ASTemplates of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASTemplatesDisconnected
	{
		[DataMember]
		public int Oid { get; set; }

		[DataMember]
		public int TemplateID { get; set; }

		[DataMember]
		public string Name { get; set; }
	}

	/// <summary>
	/// A package keyword. Mirrors ASKeywords of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASKeywordsDisconnected
	{
		[DataMember]
		public int Oid { get; set; }

		[DataMember]
		public string Keyword { get; set; }
	}

	/// <summary>
	/// A row of the test center tree: a group, application or package with its test states. Mirrors ASTestCenterTree of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASTestCenterTreeDisconnected : IASTestCenterTree
	{
		[DataMember]
		public int Parent { get; set; }

		[DataMember]
		public int Member { get; set; }

		[DataMember]
		public int PkgRowID_ { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public int GType { get; set; }

		[DataMember]
		public byte[] Icon { get; set; }

		[DataMember]
		public int AppID { get; set; }

		[DataMember]
		public TestStates Quality { get; set; }

		[DataMember]
		public TestStates AppCompat { get; set; }

		[DataMember]
		public TestStates MsixConversionCompat { get; set; }

		[DataMember]
		public TestStates Conflicts { get; set; }

		[DataMember]
		public TestStates Virtualization { get; set; }

		[DataMember]
		public TestStates RemoteApp { get; set; }

		[DataMember]
		public TestStates WebApp { get; set; }

		[DataMember]
		public TestStates Risk { get; set; }

		public bool IsPackage
		{
			get { return PkgRowID_ != 0; }
		}
	}

	/// <summary>
	/// One test result of a package. Mirrors ASTestCenterResult of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASTestCenterResultDisconnected
	{
		[DataMember]
		public int PkgID { get; set; }

		[DataMember]
		public TestType TestType { get; set; }

		[DataMember]
		public string Rule { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string Category { get; set; }

		[DataMember]
		public string Issue { get; set; }

		[DataMember]
		public string CARDRule { get; set; }

		[DataMember]
		public Severity Severity { get; set; }

		[DataMember]
		public int Flags { get; set; }

		[DataMember]
		public string TestIdExternal { get; set; }

		[DataMember]
		public int AvailableFixes { get; set; }

		[DataMember]
		public int RowID { get; set; }

		[DataMember]
		public string TargetProductName { get; set; }
	}

	/// <summary>
	/// Test results of a package, summed per category. Mirrors ASPackageTestSummary of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASPackageTestSummaryDisconnected
	{
		[DataMember]
		public string CategoryName { get; set; }

		[DataMember]
		public int TotalExecuted { get; set; }

		[DataMember]
		public int TotalErrors { get; set; }

		[DataMember]
		public int TotalWarnings { get; set; }

		[DataMember]
		public int AutoFixable { get; set; }

		[DataMember]
		public int Suppressed { get; set; }

		[DataMember]
		public int OverallAssessment { get; set; }

		[DataMember]
		public int CategoryId { get; set; }

		[DataMember]
		public int TestType { get; set; }

		[DataMember]
		public int IsVirtualized { get; set; }

		[DataMember]
		public int Recommendation { get; set; }
	}

	/// <summary>
	/// Test results of an application's packages. Mirrors ASGroupTestSummary of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASGroupTestSummaryDisconnected
	{
		[DataMember]
		public int ApplicationID { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public int GroupID { get; set; }

		[DataMember]
		public int PackageID { get; set; }

		[DataMember]
		public string ProductCode { get; set; }

		[DataMember]
		public int Issues { get; set; }

		[DataMember]
		public int Severity { get; set; }

		[DataMember]
		public string ResultType { get; set; }

		[DataMember]
		public int TestType { get; set; }

		[DataMember]
		public string DeploymentType { get; set; }
	}

	/// <summary>
	/// A test and its state. Mirrors ASTest of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASTestDisconnected
	{
		[DataMember]
		public int Oid { get; set; }

		[DataMember]
		public TestType TestType { get; set; }

		[DataMember]
		public string TestIdInternal { get; set; }

		[DataMember]
		public string TestIdExternal { get; set; }

		[DataMember]
		public string TestName { get; set; }

		[DataMember]
		public string TestBriefDescription { get; set; }

		[DataMember]
		public string TestDescription { get; set; }

		[DataMember]
		public string TestSource { get; set; }

		[DataMember]
		public int TestStatus { get; set; }

		[DataMember]
		public string TestFailureMessage { get; set; }

		[DataMember]
		public string TestHelpURL { get; set; }

		[DataMember]
		public int TestETR { get; set; }

		[DataMember]
		public FixType AvailableFixes { get; set; }

		[DataMember]
		public FixType DefaultFix { get; set; }

		[DataMember]
		public int IsBestPracticeACE { get; set; }

		[DataMember]
		public int ComplianceLevelId { get; set; }
	}

	/// <summary>
	/// A mobile test. Mirrors ASMobileTest of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASMobileTestDisconnected : ASTestDisconnected
	{
		[DataMember]
		public string VendorCode { get; set; }

		[DataMember]
		public int ParentCategoryId { get; set; }

		[DataMember]
		public List<ASCMFeatureDefinition> MobileFeatureDefinitions { get; set; }
	}

	/// <summary>
	/// A test compliance level. Mirrors ASTestCompliance of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASTestComplianceDisconnected
	{
		[DataMember]
		public int OID { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public bool Active { get; set; }

		[DataMember]
		public bool Default { get; set; }

		[DataMember]
		public bool IsCustom { get; set; }
	}

	/// <summary>
	/// A test procedure. Mirrors ASTestProcedure of the catalog model.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ASTestProcedureDisconnected
	{
		[DataMember]
		public int Oid { get; set; }

		[DataMember]
		public int TestID { get; set; }

		[DataMember]
		public string ProcedureName { get; set; }
	}
}
