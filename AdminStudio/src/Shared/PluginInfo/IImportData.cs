using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.Utilities;
using DevExpress.Xpo;
using Microsoft.ConfigurationManagement.ApplicationManagement;

namespace PluginInfo
{
	/// <summary>
	/// Which kind of catalog import the data came from.
	/// </summary>
	public enum CatalogData_ImportType
	{
		Catalog_Packages = 0
	}

	/// <summary>
	/// Import properties by name, without regard to case. Reading a name that is not there gives
	/// null rather than an exception.
	/// </summary>
	[Serializable]
	public class ImportPropertyCollection : Dictionary<string, string>
	{
		public ImportPropertyCollection() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		protected ImportPropertyCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}

		public new string this[string name]
		{
			get
			{
				string value;
				return TryGetValue(name, out value) ? value : null;
			}
			set { base[name] = value; }
		}
	}

	/// <summary>
	/// A package inside a suite: the suite's own record of it and, once imported, its catalog id.
	/// </summary>
	[Serializable]
	public class SuitePackage
	{
		public SuitePackage(string packageName, string productCode, string productVersion, string fileName, int oid, int packageId, int parentPackageId)
		{
			PackageName = packageName;
			ProductCode = productCode;
			ProductVersion = productVersion;
			FileName = fileName;
			Oid = oid;
			PackageId = packageId;
			ParentPackageId = parentPackageId;
			Transforms = new List<string>();
			Patches = new List<string>();
		}

		public string PackageName { get; set; }
		public string ProductCode { get; set; }
		public string ProductVersion { get; set; }
		public string FileName { get; set; }
		public int Oid { get; set; }
		public int PackageId { get; set; }
		public int ParentPackageId { get; set; }
		public List<string> Transforms { get; set; }
		public List<string> Patches { get; set; }
	}

	/// <summary>
	/// Where a package sits in a suite it came from.
	/// </summary>
	public class SuiteData
	{
		public bool IsChildPackage { get; set; }

		/// <summary>
		/// Catalog id of the suite package, as text.
		/// </summary>
		public string ParentPackageID { get; set; }

		/// <summary>
		/// Id of the suite's own record of this package.
		/// </summary>
		public int SuitPackageOID { get; set; }

		/// <summary>
		/// Folder the suite was unpacked to while it is imported.
		/// </summary>
		public ASTempDirectory TempPath { get; set; }
	}

	/// <summary>
	/// Whether a package is the wrapping of another catalog package, and which.
	/// </summary>
	public class ImportWrapData
	{
		public bool IsWrappedPackage { get; set; }

		public int SourcePackageID { get; set; }

		/// <summary>
		/// Path of the wrapped package relative to its suite, when it came from one.
		/// </summary>
		public string RelativePath { get; set; }
	}

	/// <summary>
	/// Everything a plug-in learns about a package while importing it, and what the catalog
	/// writer stores: the package facts, its import properties, the rows for catalog tables
	/// (Catalog), suite and wrap data, distribution ids and the application model.
	/// </summary>
	public interface IImportData : IDisposable
	{
		#region Package facts

		/// <summary>
		/// The package's own id, kept with it in the catalog.
		/// </summary>
		string Guid { get; set; }

		string FileName { get; set; }
		int PkgType { get; set; }
		int PackageId { get; set; }

		/// <summary>
		/// The catalog row of the package; the same as PackageId.
		/// </summary>
		int RowID { get; set; }

		int ExistingPackageId { get; set; }

		/// <summary>
		/// Refuse the import when the catalog already holds the same package.
		/// </summary>
		bool EnforceDuplicateDetection { get; set; }

		string GroupPath { get; set; }
		string ProductName { get; set; }
		string ProductCode { get; set; }
		string ProductVersion { get; set; }
		int ProductLanguage { get; set; }
		string UpgradeCode { get; set; }
		string PackageCode { get; set; }
		string Manufacturer { get; set; }
		string Comments { get; set; }
		string DisplayedProductName { get; set; }
		string OriginalPackageLocation { get; set; }
		string OriginalMSIFileName { get; set; }
		byte[] Icon { get; set; }
		DateTime ImportDate { get; set; }
		DateTime FileModifiedDate { get; set; }
		string InstallCommandLine { get; set; }
		string UninstallCommandLine { get; set; }
		List<string> Transforms { get; }
		List<string> SupportFiles { get; }

		#endregion

		#region Import settings

		ImportPropertyCollection ImportProperties { get; }

		/// <summary>
		/// Ids that go with the import, by name (such as "ConnectionPluginId").
		/// </summary>
		Dictionary<string, System.Guid> Properties { get; }
		CatalogData_ImportType ImportType { get; set; }
		List<string> TableExclusionList { get; }
		Dictionary<string, object> ProxyServers { get; set; }
		string DeepLinkFileExtractPath { get; set; }
		string SystemConnectionName { get; set; }
		bool DoNotTouchMSIData { get; set; }

		string GetImportProperty(string name);
		void SetImportProperty(string name, string value, bool overwrite = true);

		#endregion

		#region Catalog tables

		/// <summary>
		/// Rows for catalog tables, by table name.
		/// </summary>
		Dictionary<string, ICustomStorage> Storage { get; }

		IEnumerable<ICustomStorage> Catalog { get; }

		void AddTransform(string transform);

		#endregion

		#region Suite and wrap

		List<SuitePackage> SuitePackages { get; set; }
		SuiteData SuiteData { get; set; }
		ImportWrapData WrapData { get; set; }

		#endregion

		#region Distribution

		string CMApplicationID { get; set; }
		string CMApplicationName { get; set; }
		int CMApplicationRevision { get; set; }
		string CMScopeID { get; set; }
		string CMDeploymentID { get; set; }
		string CMDeploymentScopeID { get; set; }

		#endregion

		#region Application model

		int NumberOfUsers { get; set; }
		int NumberOfMachines { get; set; }
		ExecutionContext ExecutionContextID { get; set; }
		DetectionMethodGroupHelper DetectionMethodGroup { get; set; }
		List<RequirementHelper> Requirements { get; }
		List<AppVEnvHelper> AppvEnvironment { get; }
		List<AppVServerConnectionGroupHelper> AppVConnectionGroup { get; }
		List<DependencyHelper> Dependencies { get; }
		List<ReturnCodeHelper> ReturnCodes { get; }
		List<SupersedenceHelper> Supersedences { get; }

		void AddRequirement(RequirementHelper requirement);
		void AddAppVEnvironment(AppVEnvHelper environment);
		void AddAppVConnectionGroup(AppVServerConnectionGroupHelper connectionGroup);
		void AddDependency(DependencyHelper dependency);
		void AddReturnCode(ReturnCodeHelper returnCode);
		void AddSupersedence(SupersedenceHelper supersedence);

		#endregion

		#region Software tag

		int RequireSoftwareEntitlement { get; set; }
		string SoftwareCreatorRegId { get; set; }
		string SoftwareCreatorName { get; set; }
		string SoftwareLicensorRegId { get; set; }
		string SoftwareLicensorName { get; set; }
		string TagCreatorRegId { get; set; }
		string TagCreatorName { get; set; }

		#endregion

		#region Reimport

		/// <summary>
		/// Called before the catalog writer changes anything for this package; false stops the
		/// write.
		/// </summary>
		bool Backup(System.Guid pluginID, UnitOfWork uow);

		/// <summary>
		/// Called once the catalog writer is done with this package.
		/// </summary>
		bool CleanUpBackup(System.Guid pluginID, UnitOfWork uow);

		#endregion
	}
}
