/*
 * Holds everything known about one package import as plain settable data: package facts, import
 * properties, catalog tables keyed by name, suite and wrap data, distribution ids, application
 * model helpers and software tag fields. The constructor gives every list and dictionary a value,
 * so callers can add to them without null checks. The Add methods drop null items. Backup and
 * CleanUpBackup always return true. Dispose lets go of the suite's temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.Utilities;
using DevExpress.Xpo;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Import data not tied to a file, as the catalog rebuilds it for a stored package.
	/// </summary>
	public class ImportData : IImportData
	{
		/// <summary>
		/// Keys match in any letter case, so "Registry" and "registry" name one table. Storage
		/// hands out this same dictionary, so tables added through it show up in Catalog.
		/// </summary>
		private readonly Dictionary<string, ICustomStorage> _storage = new Dictionary<string, ICustomStorage>(StringComparer.OrdinalIgnoreCase);

		public ImportData()
		{
			// Every collection and helper object is made here so callers can fill them at once.
			// The ones with a private setter can be filled but never replaced or set to null.
			ImportProperties = new ImportPropertyCollection();
			Transforms = new List<string>();
			SupportFiles = new List<string>();
			TableExclusionList = new List<string>();
			SuitePackages = new List<SuitePackage>();
			SuiteData = new SuiteData();
			WrapData = new ImportWrapData();
			Requirements = new List<RequirementHelper>();
			AppvEnvironment = new List<AppVEnvHelper>();
			AppVConnectionGroup = new List<AppVServerConnectionGroupHelper>();
			ProxyServers = new Dictionary<string, object>();
			RequireSoftwareEntitlement = -1;
			// This is local time when the object was made, not when the package file was written.
			// FileModifiedDate keeps its default until it is set.
			ImportDate = DateTime.Now;
			// Property names match in any letter case, as the storage keys do.
			Properties = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
			Dependencies = new List<DependencyHelper>();
			ReturnCodes = new List<ReturnCodeHelper>();
			Supersedences = new List<SupersedenceHelper>();
		}

		#region Package facts

		public string Guid { get; set; }

		/// <summary>
		/// RowID is another name for PackageId: reading or writing either one changes the same
		/// value.
		/// </summary>
		public int RowID
		{
			get { return PackageId; }
			set { PackageId = value; }
		}

		public string FileName { get; set; }
		public int PkgType { get; set; }
		public int PackageId { get; set; }
		public int ExistingPackageId { get; set; }
		public bool EnforceDuplicateDetection { get; set; }
		public string GroupPath { get; set; }
		public string ProductName { get; set; }
		public string ProductCode { get; set; }
		public string ProductVersion { get; set; }
		public int ProductLanguage { get; set; }
		public string UpgradeCode { get; set; }
		public string PackageCode { get; set; }
		public string Manufacturer { get; set; }
		public string Comments { get; set; }
		public string DisplayedProductName { get; set; }
		public string OriginalPackageLocation { get; set; }
		public string OriginalMSIFileName { get; set; }
		public byte[] Icon { get; set; }
		public DateTime ImportDate { get; set; }
		public DateTime FileModifiedDate { get; set; }
		public string InstallCommandLine { get; set; }
		public string UninstallCommandLine { get; set; }
		public List<string> Transforms { get; private set; }
		public List<string> SupportFiles { get; private set; }

		#endregion

		#region Import settings

		public ImportPropertyCollection ImportProperties { get; private set; }
		public Dictionary<string, Guid> Properties { get; private set; }
		public CatalogData_ImportType ImportType { get; set; }
		public List<string> TableExclusionList { get; private set; }
		public Dictionary<string, object> ProxyServers { get; set; }
		public string DeepLinkFileExtractPath { get; set; }
		public string SystemConnectionName { get; set; }
		public bool DoNotTouchMSIData { get; set; }

		/// <summary>
		/// Reads through the collection's indexer, so what a missing name gives depends on
		/// ImportPropertyCollection.
		/// </summary>
		public string GetImportProperty(string name)
		{
			return ImportProperties[name];
		}

		/// <summary>
		/// With overwrite false, an existing value wins. Setting "X" to "a" and then calling
		/// SetImportProperty("X", "b", false) leaves "a". With the default true, the last write
		/// wins.
		/// </summary>
		public void SetImportProperty(string name, string value, bool overwrite = true)
		{
			if (overwrite || !ImportProperties.ContainsKey(name))
				ImportProperties[name] = value;
		}

		#endregion

		#region Catalog tables

		public Dictionary<string, ICustomStorage> Storage
		{
			get { return _storage; }
		}

		public IEnumerable<ICustomStorage> Catalog
		{
			get { return _storage.Values; }
		}

		public void AddTransform(string transform)
		{
			// Null or empty names are dropped. A name already listed in any letter case is not
			// added again, so adding "Fix.MST" after "fix.mst" leaves one entry.
			if (!string.IsNullOrEmpty(transform) && !Transforms.Contains(transform, StringComparer.OrdinalIgnoreCase))
				Transforms.Add(transform);
		}

		#endregion

		#region Suite and wrap

		/// <summary>
		/// Unlike the lists above, these can be replaced from outside, even with null, which
		/// Dispose checks for.
		/// </summary>
		public List<SuitePackage> SuitePackages { get; set; }
		public SuiteData SuiteData { get; set; }
		public ImportWrapData WrapData { get; set; }

		#endregion

		#region Distribution

		public string CMApplicationID { get; set; }
		public string CMApplicationName { get; set; }
		public int CMApplicationRevision { get; set; }
		public string CMScopeID { get; set; }
		public string CMDeploymentID { get; set; }
		public string CMDeploymentScopeID { get; set; }

		#endregion

		#region Application model

		public int NumberOfUsers { get; set; }
		public int NumberOfMachines { get; set; }
		public ExecutionContext ExecutionContextID { get; set; }
		public DetectionMethodGroupHelper DetectionMethodGroup { get; set; }
		public List<RequirementHelper> Requirements { get; private set; }
		public List<AppVEnvHelper> AppvEnvironment { get; private set; }
		public List<AppVServerConnectionGroupHelper> AppVConnectionGroup { get; private set; }
		public List<DependencyHelper> Dependencies { get; private set; }
		public List<ReturnCodeHelper> ReturnCodes { get; private set; }
		public List<SupersedenceHelper> Supersedences { get; private set; }

		/// <summary>
		/// Each Add method drops a null but keeps duplicates: adding the same helper twice lists it
		/// twice.
		/// </summary>
		public void AddRequirement(RequirementHelper requirement)
		{
			if (requirement != null)
				Requirements.Add(requirement);
		}

		public void AddAppVEnvironment(AppVEnvHelper environment)
		{
			if (environment != null)
				AppvEnvironment.Add(environment);
		}

		public void AddAppVConnectionGroup(AppVServerConnectionGroupHelper connectionGroup)
		{
			if (connectionGroup != null)
				AppVConnectionGroup.Add(connectionGroup);
		}

		public void AddDependency(DependencyHelper dependency)
		{
			if (dependency != null)
				Dependencies.Add(dependency);
		}

		public void AddReturnCode(ReturnCodeHelper returnCode)
		{
			if (returnCode != null)
				ReturnCodes.Add(returnCode);
		}

		public void AddSupersedence(SupersedenceHelper supersedence)
		{
			if (supersedence != null)
				Supersedences.Add(supersedence);
		}

		#endregion

		#region Software tag

		/// <summary>
		/// -1 leaves the catalog's setting as it is; 0 and 1 set it.
		/// </summary>
		public int RequireSoftwareEntitlement { get; set; }
		public string SoftwareCreatorRegId { get; set; }
		public string SoftwareCreatorName { get; set; }
		public string SoftwareLicensorRegId { get; set; }
		public string SoftwareLicensorName { get; set; }
		public string TagCreatorRegId { get; set; }
		public string TagCreatorName { get; set; }

		#endregion

		#region Reimport

		/// <summary>
		/// Import data keeps nothing in the catalog that a write could lose, so there is nothing
		/// to set aside.
		/// </summary>
		public bool Backup(Guid pluginID, UnitOfWork uow)
		{
			return true;
		}

		/// <summary>
		/// Nothing was set aside, so nothing is let go of here: the folder a suite was unpacked to
		/// stays for the imports of its packages, and goes with Dispose.
		/// </summary>
		public bool CleanUpBackup(Guid pluginID, UnitOfWork uow)
		{
			return true;
		}

		#endregion

		public void Dispose()
		{
			// Both checks are needed because SuiteData is settable. Clearing TempPath after
			// disposing it makes a second Dispose do nothing.
			if (SuiteData != null && SuiteData.TempPath != null)
			{
				SuiteData.TempPath.Dispose();
				SuiteData.TempPath = null;
			}
		}

		public override string ToString()
		{
			// With no file name set, this falls back to the type's full name.
			return FileName ?? base.ToString();
		}
	}
}
