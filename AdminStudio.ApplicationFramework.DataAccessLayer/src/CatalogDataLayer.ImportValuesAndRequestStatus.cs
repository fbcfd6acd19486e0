/*
 * Reads and writes catalog package data through XPO sessions. It queues and closes plugin upgrade
 * requests, rebuilds import data from a stored package, updates script installer command lines,
 * records conversion results, reads wrapper options and tracks request status rows. Most methods
 * run their work inside ExecuteInTransaction, which hands the lambda a session.
 * SetPluginUpgradesOnSupportedTypes creates requests in Created state, and UpdateAutoImportStatus
 * later closes them one package at a time. The import rebuild reads deployment type 0 and the
 * first parent application, then loads the extra tables named in ASCMCustomTableLog rows when
 * those tables exist in the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using PluginInfo;

using AdminStudio.Utilities;
using AdminStudio.Logger;
using AdminStudio.SCCM.Model;
using AdminStudio.TestCenter;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;


namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer, AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces.IASDataLayer
    {
        #region Plugin Upgrades
        /// <summary>
        /// Creates one upgrade request for each top-level package of the plugin's supported type,
        /// all inside one transaction. The transaction's result is discarded, so the caller gets no
        /// success flag.
        /// </summary>
        public void SetPluginUpgradesOnSupportedTypes(Guid pluginId, string pluginVersion)
        {
            ExecuteInTransaction(session =>
            {
                ASCMSupportedPackageTypes pkgSupportType = session.FindObject<ASCMSupportedPackageTypes>(new BinaryOperator("PluginID", pluginId));

                // A package's PkgType is its supported type row. When no row has this PluginID,
                // pkgSupportType is null and the packages without a type are matched.
                XPCollection<ASCMPackage> packages = new XPCollection<ASCMPackage>(session, new BinaryOperator("PkgType", pkgSupportType, BinaryOperatorType.Equal));
                foreach (ASCMPackage package in packages)
                {
                    // Child packages get no request of their own; only parent packages are queued.
                    if (package.IsChildPackage())
                        continue;

                    ASPluginUpgradeRequest request = new ASPluginUpgradeRequest(session);
                    // The request stores the supported type row itself, not the plugin Guid.
                    // UpdateAutoImportStatus reads this row back through PluginRowId.
                    request.PluginRowId = pkgSupportType;
                    request.PluginVersion = pluginVersion;
                    request.PkgRowId_ = package;
                    // Created marks the request as open. UpdateAutoImportStatus only finds
                    // requests still in this state.
                    request.UpgradeStatus = AutoImportStatus.Created.ToString();
                    request.DateUpgraded = DateTime.Now;
                }

                // Every new request is flushed in one batch after the loop, inside the same
                // transaction.
                session.FlushChanges();
                return true;
            });
        }

        /// <summary>
        /// Closes a package's open upgrade request by setting its final status. Returns false when
        /// the package has no request still in Created state, or when the transaction fails.
        /// </summary>
        public bool UpdateAutoImportStatus(int packageId, AutoImportStatus status)
        {
            if (ExecuteInTransaction(session =>
            {
                // Only a request still Created matches, so a second call for the same package
                // finds nothing and returns false.
                ASPluginUpgradeRequest request =
                    session.FindObject<ASPluginUpgradeRequest>(
                        new BinaryOperator("PkgRowId_", packageId) &&
                        new BinaryOperator("UpgradeStatus", AutoImportStatus.Created.ToString()));

                if (request == null)
                    return false;

                request.UpgradeStatus = status.ToString();

                // The version recorded when the request was queued is replaced by the current
                // PluginVersion of the supported type row referenced by PluginRowId.
                ASCMSupportedPackageTypes typePlugsupport =
                    session.FindObject<ASCMSupportedPackageTypes>(
                        new BinaryOperator("Oid", request.PluginRowId));
                request.PluginVersion = typePlugsupport.PluginVersion;

                session.FlushChanges();
                return true;
            }))
                return true;

            return false;
        }

        #endregion


        #region Import Operations

        /// <summary>
        /// Adds custom data to an existing package and, for a suite import, its bundled child
        /// packages. Custom data is inserted on every call. Child packages are inserted only when
        /// none are stored yet for this parent.
        /// </summary>
        public bool PerformImportInitialize(IImportData importdata)
        {
            if (ExecuteInTransaction(uow => {
                ASCMPackage pkgs = uow.GetObjectByKey<ASCMPackage>(importdata.ExistingPackageId);
                this.SendTransactionMessage("Adding custom data");
                PackageServices.InsertCustomData(importdata.Catalog, uow, pkgs, ReceiptID, true);
                if(importdata.SuitePackages != null && importdata.SuitePackages.Count > 0)
                {
                    var xpCollection = new XPCollection<ASCMSuitePackages>(uow, new BinaryOperator("ParentPkgRowID_", importdata.ExistingPackageId));
                    // Skips the insert when any ASCMSuitePackages row already names this package
                    // as its parent, so a repeated call does not run InsertChildPackages again.
                    if(xpCollection?.Count == 0)
                    {
                        this.SendTransactionMessage("Adding bundled packages");
                        PackageServices.InsertChildPackages(importdata, uow, pkgs, ReceiptID);
                        uow.FlushChanges();
                    }
                }

                return true;
            }))
                return true;

            return false;

        }

        private enum DistributionPackageState {Unknown, ApplicationExists, DeploymentTypeExists }

        private enum PackageAttributeType { Text, File, Selection }

        /// <summary>
        /// Loads the given package's rows from each named table that exists and adds the tables
        /// that have data to importData. Names are deduplicated case-insensitively: ["Foo", "foo",
        /// "Bar"] checks only "Foo" and "Bar", and if only Foo exists in the database, one table is
        /// loaded.
        /// </summary>
        public bool ImportDataFromTables(Int32 packageId, IEnumerable<string> tableList, IImportData importData)
        {
            if (ExecuteInTransaction(session =>
            {
                //Get current package
                ASCMPackage aSCMPackage = session.FindObject<ASCMPackage>(new BinaryOperator("RowID", packageId));

                foreach (string table in tableList.Distinct(StringComparer.OrdinalIgnoreCase).Where(t =>
                    {
                        // OBJECT_ID with type 'U' finds user tables only, so views and unknown
                        // names give 0 and are skipped. The name is passed as a parameter. The
                        // Where is lazy, so each check runs as the foreach reaches that name.
                        return (int)session.ExecuteScalar("IF OBJECT_ID(@tableName, 'U') IS NOT NULL SELECT 1 AS result ELSE SELECT 0 AS result;",
                            new[] { "tableName" }, new object[] { t }) == 1;
                    }))
                {
                    // No application or deployment type is passed here, unlike in the
                    // AddImportValues overloads.
                    LoadDatabaseTable x = new LoadDatabaseTable(session, table, aSCMPackage, null, null, true);

                    if (x.HasData)
                        importData.AddToCatalog(x.Storage);
                }

                return true;
            }))
                return true;

            return false;
        }

        /// <summary>
        /// Rebuilds import values from the stored package on a fresh unit of work, outside a
        /// transaction, into the caller's importData. Only the first deployment type and the first
        /// parent application are read, so a package without either throws.
        /// </summary>
        public bool AddImportValues(ref IImportData importData, int packageId)
        {
            // This unit of work is not part of a transaction and is never flushed; the method only
            // reads from it.
            var session = GetNewUnitOfWork();
            ASCMPackage package = this.GetASCMPackageById(packageId, session);

            // Each ASCMCustomTableLog row on deployment type 0 holds a table name in EntityValue.
            // The query is deferred and runs only when missingTables is enumerated at the end.
            IEnumerable<string> temporaryMitigations =
                package.ASCMDeploymentTypes[0].PackageData.Where(
                    data => data.StorageName == "ASCMCustomTableLog").Select(table => table.EntityValue);
            string packagePath = package.GetPackagePath();
            // Throws before importData is reassigned, so on this path the caller's object is left
            // as it was.
            if (string.IsNullOrEmpty(packagePath))
            {
                throw new ArgumentException("Failed to connect software repository path...");
            }

            Logging.logger.DebugFormat ("PackagePath : {0}", packagePath);

            // The ref parameter is replaced with a new PluginImport rather than filled in, so the
            // object the caller passed is dropped. PluginID is reset to Guid.Empty.
            // InstallCommandLine is read only when deployment type 0 has an installer; otherwise
            // it is null.
            importData = new PluginImport(packagePath, false)
            {
                Comments = package.Comments,
                DisplayedProductName = package.DisplayedProductName,
                ImportDate = package.ImportDate,
                InstallCommandLine = package.ASCMDeploymentTypes[0].Installer != null ? package.ASCMDeploymentTypes[0].Installer.GetInstallerProperty(INSTALL_COMMANDLINE) : null,
                Manufacturer = package.Manufacturer,
                OriginalMSIFileName = package.OriginalMsiFileName,
                OriginalPackageLocation = package.OriginalPackageLocation,
                PackageCode = package.PackageCode,
                PkgType = (int)package.PkgType,
                PluginID = Guid.Empty,
                ProductCode = package.ProductCode,
                ProductLanguage = package.ProductLanguage,
                ProductName = package.ProductName,
                ProductVersion = package.ProductVersion,
                UpgradeCode = package.UpgradeCode
            };

            // Transform paths are added before patch paths, so SupportFiles keeps that order.
            importData.SupportFiles.AddRange(package.TransformFilePaths);
            importData.SupportFiles.AddRange(package.PatchFilePaths);

            //import property values
            foreach (ASCMPropertyValue property in package.ParentApplications.First().Properties.Where(property =>
                property.Application.Oid == package.ParentApplications.First().Oid && IsPropertyApplicable(property, package.ASCMDeploymentTypes[0])))
            {
                importData.SetImportProperty(property.Property.Name, property.Value, false);
            }


            // Every other package data row becomes a one-entry dictionary mapping EntityKey to
            // EntityValue, added under its StorageName. This overload passes the layer's overwrite
            // setting; the transactional overload always passes true.
            using (XPCollection<ASCMPackageData> childPackages =
                new XPCollection<ASCMPackageData>(session,
                    new BinaryOperator("PkgRowID_", package) &
                    new BinaryOperator("StorageName", "ASCMCustomTableLog", BinaryOperatorType.NotEqual)))
            {
                foreach (ASCMPackageData child in childPackages)
                {
                    var dataValue = new Dictionary<string, object>();
                    dataValue.Add(child.EntityKey, child.EntityValue);
                    importData.AddToCatalog(child.StorageName, dataValue, base.overwrite);

                }
            }

            // Keeps only the logged table names that exist as user tables. Names are compared
            // case-insensitively, so differently cased duplicates are checked once.
            IEnumerable<string> missingTables = temporaryMitigations.Distinct(StringComparer.OrdinalIgnoreCase).Where(t =>
            {
                return (int)session.ExecuteScalar("IF OBJECT_ID(@tableName, 'U') IS NOT NULL SELECT 1 AS result ELSE SELECT 0 AS result;",
                    new[] { "tableName" }, new object[] { t }) == 1;
            });

            foreach (string table in missingTables)
            {

                // Unlike in ImportDataFromTables, each table load here is scoped to the first
                // parent application and deployment type 0.
                var x = new LoadDatabaseTable(session, table, package, package.ParentApplications.First(),
                    package.ASCMDeploymentTypes[0]);

                if (x.HasData)
                    importData.AddToCatalog(x.Storage);
            }
            // Every path that does not throw returns true.
            return true;
            
        }

        /// <summary>
        /// Same rebuild as the other overload, but inside a transaction, always overwriting catalog
        /// entries, and also loading additionalTables. A null additionalTables throws in Concat.
        /// The caller's rebuiltImportData receives the import data once the transaction succeeds.
        /// </summary>
        public bool AddImportValues(int packageId, ref IImportData rebuiltImportData, IEnumerable<string> additionalTables)
        {
            // A ref parameter cannot be used inside a lambda, so the result is built in this local
            // and copied out after the transaction.
            IImportData importData = null;
            if (ExecuteInTransaction(session =>
            {
                ASCMPackage package = this.GetASCMPackageById(packageId, session);

                IEnumerable<string> temporaryMitigations =
                    package.ASCMDeploymentTypes[0].PackageData.Where(
                        data => data.StorageName == "ASCMCustomTableLog").Select(table => table.EntityValue);
                string packagePath = package.GetPackagePath();
                if (string.IsNullOrEmpty(packagePath))
                {
                    // Thrown inside the transaction lambda, so how ExecuteInTransaction handles it
                    // decides whether the caller sees the exception or a false result.
                    throw new ArgumentException("Failed to connect software repository path...");
                }

                Logging.logger.DebugFormat("PackagePath : {0}", packagePath);

                importData = new PluginImport(packagePath, false)
                {
                    Comments = package.Comments,
                    DisplayedProductName = package.DisplayedProductName,
                    ImportDate = package.ImportDate,
                    InstallCommandLine = package.ASCMDeploymentTypes[0].Installer != null ? package.ASCMDeploymentTypes[0].Installer.GetInstallerProperty(INSTALL_COMMANDLINE) : null,
                    Manufacturer = package.Manufacturer,
                    OriginalMSIFileName = package.OriginalMsiFileName,
                    OriginalPackageLocation = package.OriginalPackageLocation,
                    PackageCode = package.PackageCode,
                    PkgType = (int)package.PkgType,
                    PluginID = Guid.Empty,
                    ProductCode = package.ProductCode,
                    ProductLanguage = package.ProductLanguage,
                    ProductName = package.ProductName,
                    ProductVersion = package.ProductVersion,
                    UpgradeCode = package.UpgradeCode
                };

                importData.SupportFiles.AddRange(package.TransformFilePaths);
                importData.SupportFiles.AddRange(package.PatchFilePaths);

                //import property values
                foreach (ASCMPropertyValue property in package.ParentApplications.First().Properties.Where(property =>
                    property.Application.Oid == package.ParentApplications.First().Oid && IsPropertyApplicable(property, package.ASCMDeploymentTypes[0])))
                {
                    importData.SetImportProperty(property.Property.Name, property.Value, false);
                }

                using (XPCollection<ASCMPackageData> childPackages =
                    new XPCollection<ASCMPackageData>(session,
                        new BinaryOperator("PkgRowID_", package) &
                        new BinaryOperator("StorageName", "ASCMCustomTableLog", BinaryOperatorType.NotEqual)))
                {
                    foreach (ASCMPackageData child in childPackages)
                    {
                        var dataValue = new Dictionary<string, object>();
                        dataValue.Add(child.EntityKey, child.EntityValue);
                        importData.AddToCatalog(child.StorageName, dataValue, true);
                    }
                }

                // Table names from ASCMCustomTableLog and additionalTables are merged and
                // deduplicated case-insensitively before the existence check. Example: a logged
                // "TblA" plus additional "tbla" and "TblB" leaves "TblA" and "TblB".
                IEnumerable<string> missingTables = temporaryMitigations.Concat(additionalTables).Distinct(StringComparer.OrdinalIgnoreCase).Where(t =>
                {
                    return (int)session.ExecuteScalar("IF OBJECT_ID(@tableName, 'U') IS NOT NULL SELECT 1 AS result ELSE SELECT 0 AS result;",
                        new[] { "tableName" }, new object[] { t }) == 1;
                });

                foreach (string table in missingTables)
                {
                    // Passes false as the last argument, which the first overload does not pass.
                    var x = new LoadDatabaseTable(session, table, package, package.ParentApplications.First(),
                        package.ASCMDeploymentTypes[0], false);

                    if (x.HasData)
                        importData.AddToCatalog(x.Storage);
                }
                return true;
            }))
            {
                rebuiltImportData = importData;
                return true;
            }

            return false;
        }

        #endregion


        #region Property Manager Helpers

        /// <summary>
        /// Only the uninstall program entry changes: filename is prepended to its current value,
        /// and the install command line is left alone. Example: filename "setup.exe" with value "
        /// /x" gives "setup.exe /x". The lambda returns false when the package or its script
        /// installer is not found.
        /// </summary>
        public bool UpdateInstallProgramCommandLine(int targetPackageId, string filename)
        {
            if (ExecuteInTransaction(session =>
            {
                var target = GetASCMPackageById(targetPackageId, session);
                if (target == null)
                {
                    this.SendTransactionMessage("Invalid package.");
                    return false;
                }

                // The installer of deployment type 0 must be a script installer; any other
                // installer type casts to null and stops the update.
                var ScriptInstaller = target.ASCMDeploymentTypes[0].Installer as ASCMScriptInstaller;
                if (ScriptInstaller == null)
                {
                    this.SendTransactionMessage("Invalid installer for the package.");
                    return false;
                }

                // Nothing changes when no program has the uninstall property name. Each call
                // prepends again, so two calls add filename twice.
                var uninstall = ScriptInstaller.Programs.FirstOrDefault(x => x.PropertyName == UNINSTALL_COMMANDLINE);
                if (uninstall != null)
                    uninstall.Value = $"{filename}{uninstall.Value}";

                // Nothing is saved or flushed explicitly here; the changed value is left to
                // whatever ExecuteInTransaction does with pending changes.
                return true;
            }))
                return true;

            return false;
        }

        /// <summary>
        /// Copies the install and uninstall command lines from importData onto the matching program
        /// entries of the package's script installer. A null or empty value in importData leaves
        /// the stored value as it is, and a missing program entry is not created.
        /// </summary>
        public bool UpdateProgramsValues(IImportData importData)
        {
            if (ExecuteInTransaction(session =>
            {
                var target = GetASCMPackageById(importData.PackageId, session);

                if (target == null)
                {
                    this.SendTransactionMessage("Invalid package.");
                    return false;
                }

                var ScriptInstaller = target.ASCMDeploymentTypes[0].Installer as ASCMScriptInstaller;
                if (ScriptInstaller == null)
                {
                    this.SendTransactionMessage("Invalid installer for the package.");
                    return false;
                }

                if (!importData.GetImportProperty(INSTALL_COMMANDLINE).IsNullOrEmpty())
                {
                    var installContent = ScriptInstaller.Programs.FirstOrDefault(x => x.PropertyName == INSTALL_COMMANDLINE);
                    if (installContent != null)
                        installContent.Value = importData.GetImportProperty(INSTALL_COMMANDLINE);
                }

                if (!importData.GetImportProperty(UNINSTALL_COMMANDLINE).IsNullOrEmpty())
                {
                    var uninstall = ScriptInstaller.Programs.FirstOrDefault(x => x.PropertyName == UNINSTALL_COMMANDLINE);
                    if (uninstall != null)
                        uninstall.Value = importData.GetImportProperty(UNINSTALL_COMMANDLINE);
                }

                return true;
            }))
                return true;

            return false;
        }
        #endregion


        #region Conversion Helpers

        /// <summary>
        /// Renames the converted package, deletes its output folder when it is in the repository,
        /// and stores the conversion's custom data as extended attribute rows. Returns the new
        /// displayed name, or null when no package has this RowID. The transaction's own result is
        /// not checked.
        /// </summary>
        public string UpdateConvertedPackage(int packageId, IDeploymentTypeConversionRequest conversionData)
        {
            string newPackageName = null;

            ExecuteInTransaction(session =>
            {
                ASCMPackage package = session.FindObject<ASCMPackage>(new BinaryOperator("RowID", packageId));
                // Returning here leaves newPackageName null. An empty NewPackageName keeps the
                // current display name, which is then returned. Otherwise the name is
                // GetFormattedString applied to the package with that pattern.
                if (package == null)
                    return false;

                package.DisplayedProductName = newPackageName = string.IsNullOrEmpty(conversionData.Target.NewPackageName)
                    ? package.DisplayedProductName
                    : AdminStudio.Utilities.Provider.GeneralUtilities.GetFormattedString<ASCMPackage>(package, conversionData.Target.NewPackageName);

                // Deletes the conversion's OutputPath recursively, including all files, but only
                // for packages flagged InSoftwareRepository.
                if (package.InSoftwareRepository)
                    Directory.Delete(conversionData.Target.OutputPath, true);

                foreach (KeyValuePair<string, object> item in conversionData.CustomData)
                {
                    // Entries with a null key or a null value are skipped and store nothing.
                    if (item.Key == null || item.Value == null)
                        continue;

                    string value = item.Value.ToString();
                    // Values are cut to their first 255 characters, so a 300-character value is
                    // stored as characters 0 to 254.
                    if (value.Length > 255)
                        value = value.Substring(0, 255);

                    // The key test is case-insensitive through ToLower, so "Comments" and
                    // "COMMENTS" both update the package comments. The value is still inserted as
                    // an attribute row below.
                    if (item.Key.ToLower() == "comments" || item.Key.ToLower() == "application description")
                    {
                        package.Comments = value;
                        package.Save();
                    }

                    // Inserts one row per entry, with the package id, key and truncated value as
                    // parameters. No existing row is looked up first.
                    session.ExecuteNonQuery("Insert into cstblExtendedAttributeData (PkgRowId_, Name_, DataField) Values (@packageId, @name, @dataField)",
                        new[] { "packageId", "name", "dataField" }, new object[] { packageId, item.Key, value });
                }

                return true;
            });

            return newPackageName;
        }

        #endregion


        #region Options

        /// <summary>
        /// Returns, as a string, the value of the first PSWrapper or EXEWrapper option whose
        /// PropertyName matches exactly and case-sensitively. Returns null when nothing matches,
        /// when the value is null, or when reading fails.
        /// </summary>
        public string GetWrapperOptionValue(string propertyNameString)
        {
            string propertyValue = null;

            ExecuteInTransaction(session =>
            {
                try
                {
                    // All options of both classes are loaded and then filtered in memory. If both
                    // classes define the name, whichever comes first in the collection wins.
                    XPCollection<ASOptions> options = new XPCollection<ASOptions>(session, new InOperator(CLASSNAME, new[] { "PSWrapper", "EXEWrapper" }));
                    propertyValue = options != null
                        ? options.Where(prop => prop.PropertyName.Equals(propertyNameString)).FirstOrDefault()?.PropertyValue?.ToString()
                        : null;
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, and the lambda still returns true, so
                    // the caller only sees a null result.
                    Logging.logger.Error(ex.Message);
                }
                return true;
            });

            return propertyValue;
        }

        #endregion


        #region Request Status

        /// <summary>
        /// Works in one of three modes. A null packageIds cancels every Pending request for all
        /// packages and ignores the other arguments. With isCreate, each id gets a new row with the
        /// given type and status. Otherwise, each package's newest row by ModifiedTime gets the new
        /// status, requestType is unused, and packages with no rows are skipped. An empty list
        /// changes nothing.
        /// </summary>
        public bool UpdateRequestStatus(IEnumerable<int> packageIds, bool isCreate, RequestType requestType, RequestStatus requestStatus)
        {
            return ExecuteInTransaction(uow =>
            {
                if (packageIds == null)
                {
                    // Matches on the stored text of RequestStatus.Pending, because statuses are
                    // kept as enum names.
                    foreach (ASRequestStatus request in new XPCollection<ASRequestStatus>(uow, new BinaryOperator("RequestStatus", RequestStatus.Pending.ToString())))
                    {
                        request.RequestStatus = RequestStatus.Cancelled.ToString();
                        request.ModifiedTime = DateTime.Now;
                        request.HandleTruncations();
                        request.Save();
                    }
                    return true;
                }

                foreach (int packageId in packageIds)
                {
                    if (isCreate)
                    {
                        // Created and modified times are both set to local time at creation. The
                        // package id is set directly, not through a package object.
                        ASRequestStatus request = new ASRequestStatus(uow)
                        {
                            PkgRowID_ = packageId,
                            CreatedTime = DateTime.Now,
                            ModifiedTime = DateTime.Now,
                            RequestType = requestType.ToString(),
                            RequestStatus = requestStatus.ToString()
                        };
                        request.HandleTruncations();
                        request.Save();
                    }
                    else
                    {
                        // Sorted newest first with TopReturnedObjects set to 1, so only the latest
                        // row is fetched. The id is an int, so formatting it into the criteria
                        // text gives a plain number.
                        XPCollection<ASRequestStatus> requests = new XPCollection<ASRequestStatus>(uow,
                            CriteriaOperator.Parse(string.Format("PkgRowID_ = {0}", packageId)),
                            new SortProperty("ModifiedTime", DevExpress.Xpo.DB.SortingDirection.Descending))
                        {
                            TopReturnedObjects = 1
                        };

                        ASRequestStatus latest = requests.Count > 0 ? requests[0] : null;
                        if (latest != null)
                        {
                            latest.RequestStatus = requestStatus.ToString();
                            latest.ModifiedTime = DateTime.Now;
                            latest.HandleTruncations();
                            latest.Save();
                        }
                    }
                }

                return true;
            });
        }

        #endregion
    }
}
