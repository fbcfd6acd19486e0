using System;
using System.Linq;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;

using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// The steps of an import and a reimport that the other pieces call: the package rows, the
	/// suite links, the reference data of a reimported package and the package history.
	/// </summary>
	public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer
	{
		#region Import

		/// <summary>
		/// Adds the package of an import to the catalog and returns its row id, or -1 when nothing
		/// was added. The package goes under the application it belongs to when one is found
		/// (by its distribution ids when state says the application exists, otherwise by package
		/// code under the import's group path); else under the group path, whose missing groups
		/// are created. A duplicate package is given a new displayed name, as the duplicate options
		/// say.
		/// </summary>
		private int CreatePackage(UnitOfWork uow, Guid pluginID, IImportData data, DistributionPackageState state)
		{
			bool isChildPackage = data.SuiteData != null && data.SuiteData.IsChildPackage;

			ASCMGroups parent = FindRelatedApplication(uow, data, state == DistributionPackageState.ApplicationExists) ?? CreateGroupPath(uow, data.GroupPath);
			if (parent == null)
			{
				SendTransactionMessage(string.Format("The catalog has no group for the path '{0}'", data.GroupPath));
				return -1;
			}

			if (isChildPackage ? PackageServices.HasDuplicatePackageInCatalog(uow, data) : PackageServices.HasDuplicatePackageInCatalog(uow, data, parent))
			{
				PackageServices.RenameDuplicatePackage(data, this);
			}

			ASCMPackage package = PackageServices.AddImportDataToCatalog(uow, pluginID, data, parent, Connection.ClientWorkstation, ReceiptID);
			if (package == null)
			{
				return -1;
			}

			PackageServices.InsertCustomData(data.Catalog, uow, package, ReceiptID);
			uow.FlushChanges();

			if (CheckIsSoftwareTagGeneratable(data))
			{
				PackageServices.CreateSoftwareTag(uow, package, package.RowID, ReceiptID, false);
			}

			return package.RowID;
		}

		/// <summary>
		/// Points the suite row of a child package at the package that was just added. The row is
		/// the one the parent's import left for this child (SuiteData.SuitPackageOID); when it is
		/// gone a new row under the parent package is written.
		/// </summary>
		private bool AddChildPackageToSuite(UnitOfWork uow, IImportData data, int packageID)
		{
			if (packageID <= 0)
			{
				return false;
			}

			ASCMSuitePackages suitePackage = uow.FindObject<ASCMSuitePackages>(new BinaryOperator("Oid", data.SuiteData.SuitPackageOID));
			if (suitePackage == null)
			{
				ASCMPackage parentPackage = uow.GetObjectByKey<ASCMPackage>(data.SuiteData.ParentPackageID);
				if (parentPackage == null)
				{
					return false;
				}

				suitePackage = new ASCMSuitePackages(uow)
				{
					ParentPkgRowID_ = parentPackage,
					PackageName = data.ProductName,
					ProductCode = data.ProductCode,
					ProductVersion = data.ProductVersion,
					FileName = data.FileName
				};
			}

			suitePackage.PkgRowID_ = packageID;
			suitePackage.HandleTruncations();
			return true;
		}

		/// <summary>
		/// Writes one suite row for each package the suite holds.
		/// </summary>
		private bool AddSuitePackagesToCatalog(int packageID, UnitOfWork uow, IImportData data)
		{
			ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(packageID);
			if (package == null)
			{
				return false;
			}

			SendTransactionMessage("Adding bundled packages");
			PackageServices.InsertChildPackages(data, uow, package, ReceiptID);
			return true;
		}

		#endregion

		#region Reimport

		/// <summary>
		/// Removes what a reimport writes again: the rows of the package in the custom tables
		/// its ASCMCustomTableLog rows name, and its key/value package data. With
		/// doNotTouchMSIData the MSI tables (csmsi*) keep their rows and their log rows.
		/// </summary>
		private bool DeleteReferenceData(UnitOfWork uow, int packageId, bool doNotTouchMSIData)
		{
			ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(packageId);
			if (package == null)
			{
				return false;
			}

			SendTransactionMessage("Removing the package's reference data");
			ASCMApplication application = package.ParentApplications.FirstOrDefault();
			ASCMDeploymentType deploymentType = package.ASCMDeploymentTypes.FirstOrDefault();

			Func<ASCMPackageData, bool> isKeptMsiTable = row => doNotTouchMSIData && row.StorageName == PackageServices.STR_ASCMCustomTableLog
				&& row.EntityValue != null && row.EntityValue.StartsWith("csmsi", StringComparison.OrdinalIgnoreCase);

			var packageData = new XPCollection<ASCMPackageData>(uow, new BinaryOperator("PkgRowID_", package));
			foreach (string table in packageData.Where(row => row.StorageName == PackageServices.STR_ASCMCustomTableLog && !isKeptMsiTable(row))
												 .Select(row => row.EntityValue).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
			{
				new DeleteDatabaseTable(uow, table, package, application, deploymentType).DeletePackageData();
			}

			foreach (ASCMPackageData row in packageData.Where(row => !isKeptMsiTable(row)).ToList())
			{
				row.Delete();
			}

			return true;
		}

		/// <summary>
		/// Writes the package fields and the custom data of the import onto the existing package.
		/// </summary>
		private bool UpdatePackageInfo(Guid pluginID, UnitOfWork uow, IImportData data)
		{
			ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(data.ExistingPackageId);
			if (package == null)
			{
				return false;
			}

			SendTransactionMessage("Updating package information");
			PackageServices.UpdatePackageData(package, data);
			PackageServices.InsertCustomData(data.Catalog, uow, package, ReceiptID);

			// Bundled packages are written only when the package has no suite rows yet.
			if (data.SuitePackages != null && data.SuitePackages.Count > 0 &&
				new XPCollection<ASCMSuitePackages>(uow, new BinaryOperator("ParentPkgRowID_", package.RowID)).Count == 0)
			{
				PackageServices.InsertChildPackages(data, uow, package, ReceiptID);
			}

			return true;
		}

		/// <summary>
		/// Makes sure the reimported package still has its place in the application model: a
		/// deployment type under its application, with an installer. A package without an
		/// application (a suite's child) has nothing to update.
		/// </summary>
		private bool UpdatePackageToADMILibrary(UnitOfWork uow, IImportData data)
		{
			ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(data.ExistingPackageId);
			if (package == null)
			{
				return false;
			}

			ASCMApplication application = SetParentApplication(package);
			if (application == null)
			{
				return true;
			}

			SendTransactionMessage("Updating the application model");
			PackageServices.UpdateDeploymentType(uow, application, package, data);
			return true;
		}

		/// <summary>
		/// Writes the package fields and custom data of a package import onto the package the
		/// import names (PackageId), replacing rows that already exist.
		/// </summary>
		private bool UpdatePackage(Guid pluginId, IImportData importData, UnitOfWork uow)
		{
			ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(importData.PackageId);
			if (package == null)
			{
				return false;
			}

			PackageServices.UpdatePackageData(package, importData);
			PackageServices.InsertCustomData(importData.Catalog, uow, package, ReceiptID, true);
			return true;
		}

		#endregion

		#region Package changes

		/// <summary>
		/// Stamps the package as modified now (UTC, as FileModifiedDate is read).
		/// </summary>
		private void UpdatePackageDateToModified(int packageId)
		{
			ExecuteInTransaction(uow =>
			{
				ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(packageId);
				if (package == null)
				{
					return false;
				}

				package.FileModifiedDate = DateTime.UtcNow;
				return true;
			});
		}

		/// <summary>
		/// Sets the uninstall command line of each deployment type of the package, under the
		/// property name its installer uses (MSI or script). The package is read again by its row
		/// id, so the change is saved whichever session the given object came from.
		/// </summary>
		private void UpdateConnectionUninstallString(ASCMPackage targetPackage, string uninstallCommandLine)
		{
			ExecuteInTransaction(uow =>
			{
				ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(targetPackage.RowID);
				if (package == null)
				{
					return false;
				}

				foreach (ASCMDeploymentType deploymentType in package.ASCMDeploymentTypes)
				{
					if (deploymentType.Installer is ASCMMsiInstaller)
					{
						deploymentType.SetPropertyValue(UNINSTALL_COMMANDLINE, uninstallCommandLine);
					}
					else if (deploymentType.Installer is ASCMScriptInstaller)
					{
						deploymentType.SetPropertyValue("UninstallProgram", uninstallCommandLine);
					}
				}

				return true;
			});
		}

		/// <summary>
		/// Writes one history entry for the package.
		/// </summary>
		private void RecordPackageHistory(Session session, ASCMPackage package, string description, PackageLogAction action)
		{
			if (package == null)
			{
				return;
			}

			new ASCMPackageHistoryLog(session)
			{
				PkgRowID_ = package,
				LogText = description,
				ShortDesc = description.Truncate(255),
				Type = (int)action,
				CreateDate = DateTime.Now,
				UserID = UserCredentialData.Username
			};
		}

		#endregion

		#region Helpers

		/// <summary>
		/// The class generator over the session, which gives the class info of the catalog's own
		/// tables and of the per-plugin tables it builds.
		/// </summary>
		private static XPClassGenerator GetXPClassGeneratorForConfigType(Session session)
		{
			return new XPClassGenerator(session);
		}

		/// <summary>
		/// Maps a detection method's clause to the detection type of the import data: a file system
		/// clause is a file or a folder, a Windows Installer clause a product code, a registry clause
		/// a registry key. Other clauses (scripts), and a method without a clause, get a value outside
		/// the enumeration, which the callers leave unapplied.
		/// </summary>
		private static InPackageDetectionType GetDetectionType(ASCMDetectionMethod detectionMethod)
		{
			ASCMDetectionClause clause = detectionMethod.DetectionClause;
			if (clause == null)
				return (InPackageDetectionType)(-1);
			switch (clause.DetectionType)
			{
				case DetectionTypes.FileSystem:
					return clause.FileSystemType == FileSystemTypes.Folder ? InPackageDetectionType.Folder : InPackageDetectionType.File;
				case DetectionTypes.WindowsInstaller:
					return InPackageDetectionType.MsiProductCode;
				case DetectionTypes.Registry:
					return InPackageDetectionType.Registry;
				default:
					return (InPackageDetectionType)(-1);
			}
		}

		/// <summary>
		/// Deletes the group with this row id and everything under it, as DeleteItem does for
		/// DeleteType.Group.
		/// </summary>
		public bool DeleteCollection(int id)
		{
			return DeleteItem(DeleteType.Group, id, null) == DeleteResults.Success;
		}

		#endregion
	}
}
